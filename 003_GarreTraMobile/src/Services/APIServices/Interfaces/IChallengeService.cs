/*
 * Declares the challenge data calls to the API: the user's challenges, the jury, and leaderboard
 * winners paged by start and limit.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarreTra.Mobile.Models;

namespace GarreTra.Mobile.Services.APIServices.Interfaces
{
    public interface IChallengeService
    {
        Task<BaseModel<IEnumerable<ChallengeModel>>> ListUserChallenges();
        Task<BaseModel<IEnumerable<JuryModel>>> ListJury();
        Task<BaseModel<IEnumerable<LeaderboardModel>>> ListWinnersForLeaderBoard(int start = 0, int limit = 0);
    }
}

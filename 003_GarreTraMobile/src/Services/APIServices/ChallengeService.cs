/*
 * Read-only challenge queries: every method builds a GET URL from the base address read at
 * construction and hands it to the request provider, which adds auth headers by default and wraps
 * the parsed body in BaseModel. No state is kept between calls, so the methods can be called in
 * any order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Xamarin.Forms;

namespace GarreTra.Mobile.Services.APIServices
{
    public class ChallengeService : IChallengeService
    {
        private IRequestProvider _requestProvider;
        private readonly string _baseUrl;

        public ChallengeService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
            _baseUrl = BaseFactory.GetBaseURI();
        }

        public Task<BaseModel<IEnumerable<ChallengeModel>>> ListUserChallenges()
        {
            // Only active challenges are requested; the query flag is fixed here.
            return _requestProvider.GetAsync<IEnumerable<ChallengeModel>>(_baseUrl + "Challenge/list?active=true");
        }

        public Task<BaseModel<ChallengeModel>> GetChallengeById(long id)
        {
            return _requestProvider.GetAsync<ChallengeModel>($"{_baseUrl}Challenge/list/{id}");
        }

        public Task<BaseModel<IEnumerable<LeaderboardModel>>> Leaderboard(int start, int limit)
        {
            return _requestProvider.GetAsync<IEnumerable<LeaderboardModel>>($"{_baseUrl}Challenge/leaderboard/{start}/{limit}");
        }

        public Task<BaseModel<IEnumerable<JuryModel>>> ListJury()
        {
            return _requestProvider.GetAsync<IEnumerable<JuryModel>>(_baseUrl + "Jury/list");
        }

        public Task<BaseModel<WinnerModel>> ListWinnersByChallenge(long id)
        {
            return _requestProvider.GetAsync<WinnerModel>($"{_baseUrl}Challenge/{id}/winners");
        }

        public Task<BaseModel<IEnumerable<LeaderboardModel>>> ListWinnersForLeaderBoard(int start = 0, int limit = 0)
        {
            // Sends the same leaderboard path as Leaderboard, differing only in that start and
            // limit default to 0.
            return _requestProvider.GetAsync<IEnumerable<LeaderboardModel>>($"{_baseUrl}Challenge/leaderboard/{start}/{limit}");
        }
    }
}

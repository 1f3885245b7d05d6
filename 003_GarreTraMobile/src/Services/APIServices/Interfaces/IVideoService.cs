/*
 * Declares the video calls to the API: listing the user's videos and the feed by start and limit,
 * submitting, voting on, deleting and flagging videos, counting clicks and impressions, and
 * fetching one video through FetchWithTinyUrl's string id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarreTra.Mobile.Models;

namespace GarreTra.Mobile.Services.APIServices.Interfaces
{
    public interface IVideoService
    {
        Task<BaseModel<IEnumerable<VideoModel>>> ListMyVideos(int start = 0, int limit = 0);
        Task<BaseModel<IEnumerable<VideoModel>>> ListHomeVideos(int start, int limit);
        Task<BaseModel<VideoModel>> SubmitAVideo(VideoModel videoModel);
        Task<BaseModel<bool>> VoteAVideo(long id);
        Task<BaseModel<bool>> DeleteMyVideo(long id);
        Task<BaseModel<bool>> ClickVideo(long id);
        Task<BaseModel<bool>> ImpressionOnVideo(long id);
        Task<BaseModel<VideoModel>> FetchWithTinyUrl(string id);
        Task<BaseModel<IEnumerable<ReportingReasonsModel>>> ListReportingReasons();
        Task<BaseModel<ReportedVideoModel>> FlagAVideo(long videoId, long reasonId, string description);
    }
}

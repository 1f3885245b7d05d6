/*
 * Video actions for the app: paging through the user's own videos and the home feed, submitting,
 * voting, deleting, counting clicks and impressions, lookup by short link, and reporting. Every
 * call is one request through the request provider on the base address read at construction, with
 * auth headers by default; only the delete and the two POSTs use a verb other than GET.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Xamarin.Forms;

namespace GarreTra.Mobile.Services.APIServices
{
    public class VideoService : IVideoService
    {
        private IRequestProvider _requestProvider;
        private readonly string _baseUrl;

        public VideoService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
            _baseUrl = BaseFactory.GetBaseURI();
        }

        /// <summary>
        /// Lists the my videos.
        /// </summary>
        /// <returns></returns>
        public Task<BaseModel<IEnumerable<VideoModel>>> ListMyVideos(int start = 0, int limit = 0)
        {
            // start and limit become path segments, e.g. start 20 and limit 10 give
            // Videos/my-videos/20/10.
            return _requestProvider.GetAsync<IEnumerable<VideoModel>>($"{_baseUrl}Videos/my-videos/{start}/{limit}");
        }

        public Task<BaseModel<IEnumerable<VideoModel>>> ListHomeVideos(int start, int limit)
        {
            return _requestProvider.GetAsync<IEnumerable<VideoModel>>($"{_baseUrl}Videos/list/{start}/{limit}");
        }

        public Task<BaseModel<VideoModel>> SubmitAVideo(VideoModel videoModel)
        {
            // The content type passed here is the same as the provider's default, so the request
            // is the same as it would be without it.
            return _requestProvider.PostAsync<VideoModel>(_baseUrl + "Videos/submit", videoModel, "application/json");
        }

        public Task<BaseModel<bool>> VoteAVideo(long id)
        {
            // Voting is sent as a GET, like the click and impression calls below, and yields a
            // bool wrapped in BaseModel.
            return _requestProvider.GetAsync<bool>($"{_baseUrl}Videos/{id}/vote");
        }

        public Task<BaseModel<bool>> DeleteMyVideo(long id)
        {
            return _requestProvider.DeleteAsync<bool>($"{_baseUrl}Videos/{id}");
        }

        public Task<BaseModel<bool>> ClickVideo(long id)
        {
            return _requestProvider.GetAsync<bool>($"{_baseUrl}Videos/{id}/click");
        }

        public Task<BaseModel<bool>> ImpressionOnVideo(long id)
        {
            return _requestProvider.GetAsync<bool>($"{_baseUrl}Videos/{id}/impress");
        }

        public Task<BaseModel<VideoModel>> FetchWithTinyUrl(string id)
        {
            return _requestProvider.GetAsync<VideoModel>(_baseUrl + $"Videos/tinyUrl?id={id}");
        }

        public Task<BaseModel<IEnumerable<ReportingReasonsModel>>> ListReportingReasons()
        {
            return _requestProvider.GetAsync<IEnumerable<ReportingReasonsModel>>(_baseUrl + "FlagVideos/reasons");
        }

        public Task<BaseModel<ReportedVideoModel>> FlagAVideo(long videoId, long reasonId, string description)
        {
            // The anonymous object's member names become the body's keys: videoId, reasonId and
            // description.
            var parms = new
            {
                videoId,
                reasonId,
                description
            };

            return _requestProvider.PostAsync<ReportedVideoModel>(_baseUrl + "FlagVideos", parms);
        }
    }
}

/*
 * Backs a dialog for reporting a video. It loads the reporting reasons, checks the chosen reason
 * and comment, sends the flag through FlagAVideo, and returns to VideoView. OnNavigatedTo must
 * receive a "Video" parameter before anything loads. It also captures the video list, paging
 * values and mode so that ReportVideo and GoHomeCommand can pass them back to VideoView.
 * Exceptions from loading reasons go to App Center Crashes and are not shown in the UI.
 */
using Acr.UserDialogs;
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace GarreTra.Mobile.ViewModels.VideoManagement
{
    public class ReportDialogViewModel : ViewModelBase
    {
        private INavigationService _navigationService;
        private IUserDialogs _userDialogs;
        private IPageDialogService _pageDialogService;
        private IVideoService _videoService;




        private ObservableCollection<ReportingReasonsModel> reasons = null;
        private VideoModel SelectedVideo;
        private string comment;
        private ReportingReasonsModel selectedReason;
        /// <summary>
        /// start, limit and mode are only read from the incoming parameters and passed back
        /// unchanged to VideoView.
        /// </summary>
        private int start;
        private int limit;
        private string mode;
        /// <summary>
        /// The list the reported video came from; ReportVideo marks flags on its items before
        /// handing it back.
        /// </summary>
        private IEnumerable<VideoModel> VideoList;

        public string Comment
        {
            get => comment;
            set => SetProperty(ref comment, value);
        }
        public ReportingReasonsModel SelectedReason
        {
            get => selectedReason;
            set => SetProperty(ref selectedReason, value);
        }

        public ObservableCollection<ReportingReasonsModel> Reasons
        {
            get => reasons;
            set => SetProperty(ref reasons, value);
        }


        public ReportDialogViewModel(INavigationService navigationService,
            IUserDialogs userDialogs,
            IPageDialogService pageDialogService,
            IVideoService videoService)
        {
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _pageDialogService = pageDialogService;
            _videoService = videoService;
            CloseCommand = new DelegateCommand(async () =>
            {
                var res = await _navigationService.GoBackAsync();
                if (!res.Success)
                {
                    Console.WriteLine(res.Exception);
                }
            });
            LoadReasons = new AsyncCommand(LoadReportReasons, onException: LoadReasonFailed);
        }

        private void LoadReasonFailed(Exception obj)
        {
            Crashes.TrackError(obj);
        }

        private async Task LoadReportReasons()
        {
            IsBusy = true;
            var (response, errorResponse) = await new HttpTaskHandler()
                .SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
                .Process(() => _videoService.ListReportingReasons());

            Response = errorResponse;
            IsBusy = false;
            // Any non-null response replaces Reasons with a new collection built from
            // response.Data. Without a response, the stored error message is shown instead.
            if (response != null)
            {
                Reasons = new ObservableCollection<ReportingReasonsModel>(response.Data);
            }
            else
            {
                if (Response != null)
                {
                    await _pageDialogService.DisplayAlertAsync("Error", Response.ErrorMessage, AppResources.ok);
                }
            }
        }

        public AsyncCommand LoadReasons { get; }
        public AsyncCommand ReportVideo => new AsyncCommand(async () =>
        {
            // The last loaded reason requires a comment: with reason Ids 1, 2 and 3, choosing 3
            // with an empty comment shows this alert. The comparison also holds when no reason is
            // selected and the list is null or empty, because both sides are then null.
            if (SelectedReason?.Id == Reasons?.LastOrDefault()?.Id && string.IsNullOrEmpty(Comment))
            {
                await _pageDialogService.DisplayAlertAsync("Error", "Please enter the additional info", "OK");
                return;
            }
            if (SelectedReason == null)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.error, AppResources.requiredfield, AppResources.ok);
                return;
            }

            // The loading overlay is hidden right after the request returns, before any result
            // alert.
            _userDialogs.ShowLoading("Sending the Report");
            var (response, errorResponse) = await new HttpTaskHandler()
                .SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
                .Process(() => _videoService.FlagAVideo(SelectedVideo.Id, SelectedReason.Id, Comment));
            Response = errorResponse;
            _userDialogs.HideLoading();
            if (response?.Data != null)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.successful, response.Message, AppResources.ok);
                // The flag is applied per uploader: the reported video and every video in
                // VideoList with the same UserId are marked, so VideoView shows it across the
                // returned list.
                SelectedVideo.IsUserFlagged = true;
                var allList = VideoList.Where(video => video.UserId == SelectedVideo.UserId);
                foreach (var x in allList)
                {
                    x.IsUserFlagged = true;
                }
                var nav = new NavigationParameters
                {
                    { "mode", mode },
                    { "VideoList", VideoList },
                    { "Video", SelectedVideo},
                    { "start", start },
                    { "limit", limit},
                };
                // The relative path removes two pages from the stack, this dialog included, and
                // then shows VideoView with the original list and paging values.
                await _navigationService.NavigateAsync("../../VideoView", nav);
            }
            else
            {
                // A response without Data shows its server message; with no response, the
                // ErrorMessage from the error tuple is shown if there is one.
                if (response != null)
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.error, response.Message, AppResources.ok);
                }
                else
                {
                    if (Response != null)
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.error, Response.ErrorMessage, AppResources.ok);
                    }
                }
            }
        });

        /// <summary>
        /// Returns to VideoView with the same parameters as a successful report, but changes no
        /// flags.
        /// </summary>
        public AsyncCommand GoHomeCommand => new AsyncCommand(async () =>
        {
            var nav = new NavigationParameters
            {
                {"mode", mode },
                {"VideoList", VideoList },
                {"Video", SelectedVideo},
                {"start", start },
                {"limit", limit },
            };
            await _navigationService.NavigateAsync("../../VideoView", nav);
        });


        public DelegateCommand CloseCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The other values are read only when a Video parameter is present, and reasons load
            // only in that case. Missing keys leave their fields at their default values.
            if (parameters.TryGetValue("Video", out SelectedVideo))
            {
                parameters.TryGetValue("start", out start);
                parameters.TryGetValue("limit", out limit);
                parameters.TryGetValue("VideoList", out VideoList);
                parameters.TryGetValue("mode", out mode);
                // ExecuteAsync is not awaited, so navigation finishes while the reasons are still
                // loading.
                LoadReasons.ExecuteAsync();
            }
        }
    }
}

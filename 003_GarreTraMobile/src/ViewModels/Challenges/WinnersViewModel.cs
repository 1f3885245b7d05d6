/*
 * Loads leaderboard winners and keeps them both as a flat WinnersList and grouped by challenge in
 * WinnersGroup; it also opens a tapped winner's video. LoadDataCommand and RefreshPage both call
 * LoadWinners, which runs ListWinnersForLeaderBoard through HttpTaskHandler with no retry on
 * InternetException and stores the error in Response. ShowVideoCommand converts a LeaderboardModel
 * into a VideoModel and navigates to VideoView in single mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using GarreTra.Mobile.Resources;

namespace GarreTra.Mobile.ViewModels.Challenges
{
    public class WinnersViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IChallengeService _challengeService;
        public IAsyncCommand<LeaderboardModel> ShowVideoCommand { get; set; }
        public IAsyncCommand LoadDataCommand { get; }
        public WinnersViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IChallengeService challengeService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _challengeService = challengeService;
            LoadDataCommand = new AsyncCommand(LoadData);
            ShowVideoCommand = new AsyncCommand<LeaderboardModel>(ShowVideo);
        }

        private async Task ShowVideo(LeaderboardModel item)
        {
            // A null item, such as from a command fired without a parameter, does nothing.
            if (item is not null)
            {
                // The item becomes a VideoModel through a JSON round trip, so only properties
                // whose serialized names match VideoModel's carry over, and the rest keep their
                // defaults.
                var video = JsonConvert.DeserializeObject<VideoModel>(JsonConvert.SerializeObject(item));
                var nav = new NavigationParameters();
                nav.Add("mode", "single");
                nav.Add("Video", video);
                await _navigationService.NavigateAsync("VideoView", nav);
            }

        }

        private async Task LoadData()
        {
            await LoadWinners();

        }

        public override async void RefreshPage()
        {
            await LoadWinners();

        }

        public DelegateCommand BackCommand => new DelegateCommand(async () =>
        {
            await _navigationService.GoBackAsync();
        });

        private System.Collections.Generic.IEnumerable<LeaderboardModel> winnersList;
        public System.Collections.Generic.IEnumerable<LeaderboardModel> WinnersList
        {
            get { return winnersList; }
            set
            {
                SetProperty(ref winnersList, value);
            }
        }


        private System.Collections.Generic.List<WinnerGroup> winnersGroup;
        public System.Collections.Generic.List<WinnerGroup> WinnersGroup
        {
            get { return winnersGroup; }
            set
            {
                SetProperty(ref winnersGroup, value);
            }
        }

        async Task LoadWinners()
        {
            IsBusy = true;

            var (result, Error) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry))
                         .Process(() => _challengeService.ListWinnersForLeaderBoard());
            Response = Error;
            IsBusy = false;
            if (result?.Data is not null)
            {
                WinnersList = result.Data;
                var winnerGroups = new List<WinnerGroup>();
                // Groups keep the order in which each ChallengeId first appears; for example,
                // winners with ids A, B, A give two groups: A with two entries, then B with one.
                var group = WinnersList.GroupBy(x => x.ChallengeId);
                foreach (var item in group)
                {
                    var challengeWinners = item.ToList();
                    // Title and timeline are taken from the first winner in each group, so the
                    // values on the other entries of that challenge are not used.
                    winnerGroups.Add(
                    new WinnerGroup(
                        item?.FirstOrDefault()?.ChallengeTitle,
                        item?.FirstOrDefault()?.Timeline,
                        challengeWinners));
                }
                // The grouped list is replaced as a whole, which raises a single change
                // notification for the bound view.
                WinnersGroup = winnerGroups;
            }
            else if (result is not null)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.error, result.Message, AppResources.ok);

            }
        }
    }
}

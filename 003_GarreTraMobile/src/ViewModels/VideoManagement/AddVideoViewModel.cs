/*
 * Lets a signed-in user pick one of their challenges and a video from the device, then hands both
 * to the VideoEdit page. On first navigation to the page, GetChallenges fetches the user's
 * challenges through HttpTaskHandler and preselects the first one. SelectVideo needs that
 * selection and a stored access token before it opens the picker. ShowInstruction sends an HTML
 * string to InstructionDialog, whose view model reads it back under the same "instructions" key.
 */
using System;
using System.Threading.Tasks;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Views;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using GarreTra.Mobile.Resources;
using Prism.Services.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace GarreTra.Mobile.ViewModels.VideoManagement
{
    public class AddVideoViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IVideoPicker _videoPicker;
        private readonly IUserDialogs _userDialogs;
        private readonly IDialogService _dialogService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IChallengeService _challengeService;
        /// <summary>
        /// Stays null until GetChallenges gets data, and is then replaced as a whole rather than
        /// updated in place.
        /// </summary>
        private IEnumerable<ChallengeModel> challenges = null;
        private ChallengeModel selectedChallenge;


        public IAsyncCommand LoadDataCommand { get; }
        public DelegateCommand<string> ShowInstructionCommand { get; }

        public IEnumerable<ChallengeModel> Challenges
        {
            get => challenges;
            set => SetProperty(ref challenges, value);
        }

        public ChallengeModel SelectedChallenge
        {
            get => selectedChallenge;
            set => SetProperty(ref selectedChallenge, value);
        }

        private bool IsCompetitionSelected(object arg)
        {
            return SelectedChallenge != null;
        }

        public AddVideoViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IVideoPicker videoPicker,
            IChallengeService challengeService,
            IUserDialogs userDialogs,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _challengeService = challengeService;
            _videoPicker = videoPicker;
            _userDialogs = userDialogs;
            _dialogService = dialogService;
            LoadDataCommand = new AsyncCommand(GetChallenges);
            ShowInstructionCommand = new DelegateCommand<string>(ShowInstruction);
        }

        /// <summary>
        /// A blank or whitespace argument becomes a fixed "No instructions available" paragraph,
        /// and any other text gets a trailing line break, so "Rules" becomes "Rules&lt;br/&gt;".
        /// The navigation task is not awaited.
        /// </summary>
        private void ShowInstruction(string obj)
        {
            var navParameters = new NavigationParameters();
            if (string.IsNullOrWhiteSpace(obj))
            {
                obj = "<p>No instructions available</p><br/>";
            }
            else
            {
                obj += "<br/>";
            }
            navParameters.Add("instructions", obj);
            _navigationService.NavigateAsync("InstructionDialog", navParameters);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Loading only on NavigationMode.New means that coming back to this page keeps the
            // current list and selection instead of fetching them again.
            var navigationMode = parameters.GetNavigationMode();
            if (navigationMode == NavigationMode.New)
              LoadDataCommand.Execute(null);
        }

        /// <summary>
        /// IsBusy is cleared as soon as the request ends, before any alert. Response takes the
        /// error half of the tuple, and when there is no response at all no alert is shown here.
        /// </summary>
        public async Task GetChallenges()
        {
            IsBusy = true;
            var (response, errorResponse) = await new HttpTaskHandler()
                .SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
                .Process(() => _challengeService.ListUserChallenges());

            Response = errorResponse;
            IsBusy = false;
            if (response?.Data != null)
            {
                Challenges = response.Data;
                // Preselecting the first challenge lets the user pick a video without touching the
                // list; an empty list leaves the selection null.
                SelectedChallenge = response.Data?.FirstOrDefault();
            }
            else
            {
                if (response != null)
                    await _pageDialogService.DisplayAlertAsync(AppResources.error, response.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Expression-bodied, so each read of this property, like SelectVideoCommand, builds a new
        /// command instance.
        /// </summary>
        public DelegateCommand GoHomeCommand => new DelegateCommand(async () => { await _navigationService.GoBackAsync(); });

        public IAsyncCommand SelectVideoCommand => new AsyncCommand(SelectVideo);

        private async Task SelectVideo()
        {
            // With a token but no selected challenge, neither branch runs and the command does
            // nothing.
            if (SelectedChallenge != null && !string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                try
                {
                    var videoURL = await _videoPicker.PickVideo();
                    // A null path is taken as a cancelled pick, so no navigation happens.
                    if (videoURL == null)
                    {
                        return;
                    }
                    var navigationParam = new NavigationParameters();
                    navigationParam.Add("path", videoURL);
                    // VideoEdit receives the picked path under "path" and the challenge Id under
                    // "challengeid".
                    navigationParam.Add("challengeid", SelectedChallenge.Id);
                    var result = await _navigationService.NavigateAsync("VideoEdit", navigationParam );
                    if (!result.Success)
                        Console.WriteLine(result);
                    _userDialogs.HideLoading();
                }
                catch (Exception)
                {
                    // Any exception from the picker or from the navigation ends up here and is
                    // reported as a gallery permission problem.
                    await _pageDialogService.DisplayAlertAsync("Error", "Can't select Video from Gallery, ensure permission is given to access your gallery", "OK");
                }
            }
            else if (string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                var res = await _pageDialogService.DisplayAlertAsync("Not Logged In", "You should log in to your GarreTra to upload video", AppResources.LoginNow, AppResources.cancel);
                if (res)
                {
                    // An absolute URI, so the navigation stack is replaced by
                    // NavigationPage/LoginPage instead of having the page pushed onto it.
                    await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/LoginPage");
                }
                
            }
        }
    }
}

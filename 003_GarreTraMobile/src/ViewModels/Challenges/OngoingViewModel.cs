/*
 * Loads the current user's challenges through ListUserChallenges for the ongoing tab and exposes
 * them as ChallengeList. LoadDataCommand and RefreshPage share LoadChallenges, which runs the call
 * through HttpTaskHandler with no retry on InternetException and stores the handler's error in
 * Response.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using GarreTra.Mobile.Resources;
namespace GarreTra.Mobile.ViewModels.Challenges
{
    public class OngoingViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IChallengeService _challengeService;
        public IAsyncCommand LoadDataCommand { get; }
        public OngoingViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IChallengeService challengeService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _challengeService = challengeService;
            LoadDataCommand = new AsyncCommand(LoadData);
        }

        private async Task LoadData()
        {
            await LoadChallenges();

        }

        public override async void RefreshPage()
        {
            await LoadChallenges();

        }

        public DelegateCommand BackCommand => new DelegateCommand(async () =>
        {
            await _navigationService.GoBackAsync();
        });

        private System.Collections.Generic.IEnumerable<Models.ChallengeModel> challengeList;
        public System.Collections.Generic.IEnumerable<Models.ChallengeModel> ChallengeList
        {
            get { return challengeList; }
            set
            {
                SetProperty(ref challengeList, value);
            }
        }

        private async Task LoadChallenges()
        {
            IsBusy = true;
            // The list is cleared before the request, so a failed or data-less load leaves it
            // empty rather than still showing the previous challenges.
            ChallengeList = null;

            var (result, Error) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry))
                         .Process(() => _challengeService.ListUserChallenges());
            Response = Error;
            IsBusy = false;
            // A non-null result with null data shows the server message in an alert. A null result
            // shows no alert, so Response is the only sign of the error.
            if (result?.Data is not null)
            {
                ChallengeList = result.Data;
            }
            else if (result is not null)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.error, result.Message, AppResources.ok);

            }
        }
    }
}

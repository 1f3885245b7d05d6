/*
 * Loads the jury list from the challenge service for one challenges tab and exposes it as
 * JuryList. LoadDataCommand and RefreshPage both go through LoadJury. LoadJury marks the page
 * busy, runs the call through HttpTaskHandler with a policy that does not retry on
 * InternetException, and copies the handler's error into Response.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using GarreTra.Mobile.Resources;
namespace GarreTra.Mobile.ViewModels.Challenges
{
    public class JuryViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IChallengeService _challengeService;
        public IAsyncCommand LoadDataCommand { get; }
        public JuryViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IChallengeService challengeService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _challengeService = challengeService;
            LoadDataCommand = new AsyncCommand(LoadData);
        }

        private async Task LoadData()
        {
            await LoadJury();

        }

        public DelegateCommand BackCommand => new DelegateCommand(async () =>
        {
            await _navigationService.GoBackAsync();
        });

        private System.Collections.Generic.IEnumerable<Models.JuryModel> juryList;
        public System.Collections.Generic.IEnumerable<Models.JuryModel> JuryList
        {
            get { return juryList; }
            set
            {
                SetProperty(ref juryList, value);
            }
        }

        public override async void RefreshPage()
        {
            await LoadJury();
        }

        private async Task LoadJury()
        {
            IsBusy = true;


            // The result and the error come back as a pair, and Response is set from the error
            // whether or not a result came back.
            var (result, Error) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry))
                         .Process(() => _challengeService.ListJury());
            Response = Error;
            IsBusy = false;
            // Non-null data replaces JuryList, and a result without data shows its message in an
            // alert. A null result shows nothing and keeps the previous list, so the error appears
            // only through Response.
            if (result?.Data is not null)
            {
                JuryList = result.Data;
            }
            else if (result is not null)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.error, result.Message, AppResources.ok);

            }
        }
    }
}

/*
 * First signup step: the user picks a date of birth and a nationality. The country list loads
 * through LoadDataCommand on each forward navigation, but not when returning with Back. Next
 * passes the chosen DOB and nationality to SignupStep2 as navigation parameters without validating
 * them. Server calls go through HttpTaskHandler; Response keeps the call outcome, and a result
 * without data shows its message.
 */
using Acr.UserDialogs;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;

namespace GarreTra.Mobile.ViewModels.Onboarding
{
    public class SignupStep1ViewModel: ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        IAccountService _accountService;
        private readonly IUserDialogs _userDialogs;
        public SignupStep1ViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IAccountService accountService, IUserDialogs userDialogs)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _accountService = accountService;
            _userDialogs = userDialogs;            
            // Built once here, unlike the other commands, which are rebuilt on every getter read.
            LoadDataCommand = new AsyncCommand(LoadData);
            // The default date and the picker's upper limit are both set to now minus 13 years, so
            // the picker cannot offer a date that makes the user younger than 13.
            DOB = DateTime.Now.AddYears(-13);
            MaxDate = DateTime.Now.AddYears(-13);
            // Initial colour for the nationality picker; nothing in this class changes it
            // afterwards.
            NationalityPickerColor = Xamarin.Forms.Color.FromHex("#AFB3B9");
        }
        public IAsyncCommand LoadDataCommand { get; }
        private async Task LoadData()
        {         
            await GetCountries();
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Returning with Back keeps the loaded countries and the current selection instead of
            // refetching.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
                return;
            // Execute starts the load without awaiting it, so OnNavigatedTo returns before the
            // countries arrive.
            LoadDataCommand.Execute(null);
        }
        private IEnumerable<CountryModel> countries;
        public IEnumerable<CountryModel> Countries
        {
            get { return countries; }
            set { SetProperty(ref countries, value); }
        }
        private CountryModel selectedNationality;
        public CountryModel SelectedNationality
        {
            get { return selectedNationality; }
            // Null assignments are ignored, so once a country is chosen, the binding cannot reset
            // SelectedNationality to null. Until a choice is made it stays null.
            set { if(value != null) SetProperty(ref selectedNationality, value); }
        }
        private Color nationalityPickerColor;
        public Color NationalityPickerColor
        {
            get { return nationalityPickerColor; }
            set { SetProperty(ref nationalityPickerColor, value); }
        }
        private DateTime dob;
        public DateTime DOB
        {
            get { return dob; }
            set { SetProperty(ref dob, value); }
        }
        private DateTime maxDate;
        public DateTime MaxDate
        {
            get { return maxDate; }
            set { SetProperty(ref maxDate, value); }
        }
        public DelegateCommand ClearDateCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Clearing restores the default date (now minus 13 years) rather than leaving
                    // the date empty.
                    DOB = DateTime.Now.AddYears(-13);
                });
            }
        }
        public DelegateCommand BackCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    await _navigationService.GoBackAsync();
                });
            }
        }
        public DelegateCommand NextCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // SelectedNationality may still be null here; SignupStep2 then leaves the
                    // country unset.
                    NavigationParameters nav = new NavigationParameters
                    {
                        { "DOB", DOB },
                        { "Nationality",SelectedNationality}
                    };
                    await _navigationService.NavigateAsync("SignupStep2",nav);
                });
            }
        }
        /// <summary>
        /// Awaited by LoadData; when the call succeeds, Countries is replaced with the returned
        /// list.
        /// </summary>
        public async Task GetCountries()
        {
            var (result, response) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
                .Process(() => _accountService.ListCountries(0, 0));
            Response = response;
            // Same outcome handling as the other calls: Data set fills the list, a result with
            // null Data shows its message, and a null result does nothing here.
            if (result?.Data != null)
            {
                Countries = result.Data;
            }
            else if (result != null)
                await _pageDialogService.DisplayAlertAsync(AppResources.error, result.Message, AppResources.ok);
        }
    }
}

/*
 * Final onboarding page model: when it is navigated to with a "UserData" parameter, it wipes
 * stored settings and saves that user as the current account. Its command then resets navigation
 * to the home page.
 */
using Acr.UserDialogs;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using GarreTra.Mobile.Views;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using Xamarin.Forms.Internals;

namespace GarreTra.Mobile.ViewModels.Onboarding
{
    public class AllSetPageViewModel: ViewModelBase
    {
        private readonly INavigationService _navigationService;
        public AllSetPageViewModel(INavigationService navigationService)
        {
            this._navigationService = navigationService;
        }
        private UserModel userData;
        public UserModel UserData
        {
            get { return userData; }
            set { SetProperty(ref userData, value); }
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.ContainsKey("UserData"))
            {
                // A direct cast, so a value that is not a UserModel throws here, while a null
                // value passes through to StoreAccount.
                UserData = (UserModel)parameters["UserData"];
                Settings.ClearAllData();
                AccountHelper.StoreAccount(UserData);
            }
        }

        public DelegateCommand ToHomeCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // The "///" form is Prism absolute navigation, which replaces the whole stack,
                    // so Back cannot return to the onboarding pages.
                    await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/HomePage");
                });
            }
        }
    }
}

/*
 * Login page model. It checks that both fields are filled, then sends the credentials through
 * HttpTaskHandler under a no-retry policy for InternetException while a loading dialog is shown.
 * On success it wipes stored settings, saves the returned account and resets navigation to the
 * home page; if the call returns a result without data, it shows that result's message. It also
 * handles the show-password toggle and navigation to signup and forgot-password.
 */
using Acr.UserDialogs;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using GarreTra.Mobile.Views;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using Xamarin.Essentials;
using AsyncAwaitBestPractices.MVVM;
namespace GarreTra.Mobile.ViewModels.Onboarding
{
    public class LoginPageViewModel: ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        IAccountService _accountService;
        private readonly IUserDialogs _userDialogs;
        private readonly string _forgotPasswordUrl;
        public LoginPageViewModel(INavigationService navigationService,IPageDialogService pageDialogService,
            IAccountService accountService, IUserDialogs userDialogs)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _accountService = accountService;
            _userDialogs = userDialogs;
            // Starts true so the password is masked when the page first appears.
            IsPassword = true;
            _forgotPasswordUrl = BaseFactory.GetForgotPassword();
        }
        private string username;
        public string Username
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }
        private string password;
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }
        private bool isPassword;
        public bool IsPassword
        {
            get { return isPassword; }
            set { SetProperty(ref isPassword, value); }
        }
        /// <summary>
        /// Each read of the getter builds a fresh command. Executing it flips IsPassword, which
        /// switches the entry between masked and plain text.
        /// </summary>
        public DelegateCommand ShowPasswordCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (IsPassword)
                        IsPassword = false;
                    else
                        IsPassword = true;
                });
            }
        }
        public DelegateCommand GoToSignup
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    await _navigationService.NavigateAsync("SignupStep1");
                });
            }
        }
        public DelegateCommand ForgotPassword
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    await _navigationService.NavigateAsync("ForgotPassword");
                });
            }
        }
        /// <summary>
        /// Execution sequence: validate the fields, show loading, await Process, store Response,
        /// hide loading, then branch on the result.
        /// </summary>
        public AsyncCommand LoginCommand
        {
            get
            {
                return new AsyncCommand( async () =>
                {
                    // Whitespace-only input counts as missing, so "   " as a username shows the
                    // required-field alert and makes no call.
                    if (!string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password))
                    {
                        _userDialogs.ShowLoading(AppResources.loggingin);
                        var (result, response) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, true, false))
                            .Process(() => _accountService.Login(Username, Password),LoginCommand);
                        // Stored on the base view model so the page can react to how the call
                        // ended.
                        Response = response;
                        _userDialogs.HideLoading();
                        // There are three outcomes. Data set means the login succeeded. A result
                        // with null Data shows the server's message. A null result shows no dialog
                        // here.
                        if (result?.Data != null)
                        {
                            // Settings are wiped before the new account is stored, so the stored
                            // values come only from this login.
                            Settings.ClearAllData();
                            AccountHelper.StoreAccount(result.Data);
                            // Absolute navigation resets the stack, so Back does not lead back to
                            // the login page.
                            var res = await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/HomePage");
                        }
                        else if (result != null)
                            await _pageDialogService.DisplayAlertAsync(AppResources.error, result.Message, AppResources.ok);
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.error, AppResources.requiredfield, AppResources.ok);
                    }
                });
            }
        }
    }
}

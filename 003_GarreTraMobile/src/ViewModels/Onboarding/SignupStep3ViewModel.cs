/*
 * Runs the final sign-up step: it takes the partly filled SignUpModel from the previous step,
 * collects a password and its confirmation, and submits the registration. Password and
 * ConfirmPassword keep PasswordError in step with whether the two match. FinishCommand submits
 * only when both are non-blank and equal, copying the password into UserData first. SignUp shows a
 * loading dialog around the HttpTaskHandler call and, when data comes back, navigates by an
 * absolute route to AllSetPage inside a NavigationPage, passing the returned user data.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Prism.Services;
using Acr.UserDialogs;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Helpers;
namespace GarreTra.Mobile.ViewModels.Onboarding
{
    public class SignupStep3ViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private IAccountService _accountService;
        private IUserDialogs _userDialogs;
        private SignUpModel userData;
        private string password;
        private bool passwordError;
        private string confirmPassword;
        public SignupStep3ViewModel(INavigationService navigationService, IAccountService accountService, IPageDialogService pageDialogService, IUserDialogs userDialogs)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _accountService = accountService;
            _userDialogs = userDialogs;    
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // FinishCommand needs UserData to be set, because it writes the password into it
            // before submitting.
            if (parameters.ContainsKey("UserData"))
            {
                UserData = (SignUpModel)parameters["UserData"];
            }
        }

        public SignUpModel UserData
        {
            get { return userData; }
            set { SetProperty(ref userData, value); }
        }

        public string Password
        {
            get { return password; }
            set
            {
                SetProperty(ref password, value);
                // A confirmation already typed is checked again against the new password.
                if (ConfirmPassword != null)
                    PasswordError = ConfirmPassword != value;
            }
        }

        public bool PasswordError
        {
            get { return passwordError; }
            set { SetProperty(ref passwordError, value); }
        }
        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set
            {
                SetProperty(ref confirmPassword, value);
                // Strings are compared with ordinal equality, so a confirmation that differs only
                // in case counts as a mismatch; for example, "abc" against "ABC" sets
                // PasswordError.
                if (Password != value)
                {
                    PasswordError = true;
                }
                else
                {
                    PasswordError = false;
                }
            }
        }

        public DelegateCommand BackCommand => new DelegateCommand(async () =>
        {
            await _navigationService.GoBackAsync();
        });

        public DelegateCommand FinishCommand => new DelegateCommand(async () =>
        {
            // final validations
            if (!string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(ConfirmPassword))
            {
                // When the fields differ nothing is sent, and PasswordError already shows the
                // mismatch in the view.
                if (Password == ConfirmPassword)
                {
                    // The password is copied into the model passed from the earlier steps, so
                    // those earlier fields go to the server together with it.
                    UserData.Password = Password;
                    await SignUp(UserData);
                }
            }
        });

        public async System.Threading.Tasks.Task SignUp(SignUpModel Userdata)
        {
            _userDialogs.ShowLoading(@"Registering...", null);

            var (result, Error) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry))
                    .Process(() => _accountService.SignUp(Userdata));
            Response = Error;
            // The loading dialog is hidden as soon as the call returns, before any navigation or
            // alert, including when the result is null.
            _userDialogs.HideLoading();
            if (result?.Data is not null)
            {
                var nav = new NavigationParameters();
                nav.Add("UserData", result.Data);
                // Navigation happens only when data comes back. A result without data shows its
                // message in an alert, and a null result leaves the user on this page with the
                // error only in Response.
                await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/AllSetPage", nav);
            }
            else if(result is not null)
            {
                await _pageDialogService.DisplayAlertAsync(Resources.AppResources.error, result.Message, Resources.AppResources.ok);

            }
        }
    }

}

/*
 * Backs the change-password form. SaveCommand first requires all three fields to be non-blank,
 * then requires the new password and its confirmation to match, and only then calls ResetPassword
 * with the old and new values. A true Data result shows the server's message and goes back;
 * anything else stays on the page.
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

namespace GarreTra.Mobile.ViewModels.Profile
{
    public class UpdatePasswordViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private IMyProfileService _myProfileService;
        private IPageDialogService _pageDialogService;
        private IUserDialogs _userDialog;
        public UpdatePasswordViewModel(INavigationService navigationService, IMyProfileService myProfileService, IPageDialogService pageDialogService, IUserDialogs userDialog)
        {
            _navigationService = navigationService;
            _myProfileService = myProfileService;
            _pageDialogService = pageDialogService;
            _userDialog = userDialog;

        }
        private string oldPassword;
        public string OldPassword
        {
            get => oldPassword;
            set => SetProperty(ref oldPassword, value);
        }

        private string newPassword;
        public string NewPassword
        {
            get => newPassword;
            set => SetProperty(ref newPassword, value);
        }
        private string confirmPassword;
        public string ConfirmPassword
        {
            get => confirmPassword;
            set => SetProperty(ref confirmPassword, value);
        }

        public DelegateCommand BackCommand => new DelegateCommand(async () =>
        {
            await _navigationService.GoBackAsync();
        });

        public DelegateCommand SaveCommand => new DelegateCommand(async () =>
        {
            // The check passes only when all three fields contain non-whitespace text. Example:
            // OldPassword "a", NewPassword "b", ConfirmPassword "  " makes the inner AND false, so
            // the negation is true and the alert is shown.
            if (!(!string.IsNullOrWhiteSpace(NewPassword) && !string.IsNullOrWhiteSpace(ConfirmPassword)) || string.IsNullOrWhiteSpace(OldPassword))
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.error, "Passwords can't be empty", AppResources.ok);
                return;
            }
            // This is an ordinal, case-sensitive string comparison, so "Abc" and "abc" count as a
            // mismatch.
            if (NewPassword == ConfirmPassword)
            {
                _userDialog.ShowLoading();
                var (result, message) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false)).Process(() => _myProfileService.ResetPassword(OldPassword, NewPassword));

                Response = message;
                _userDialog.HideLoading();
                // Data is a boolean success flag. False shows the server's message as an error,
                // and a null result shows no alert, leaving only Response set.
                if (result != null && result.Data)
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.successful, result.Message, AppResources.ok);
                    await _navigationService.GoBackAsync();
                }
                else if (result != null)
                    await _pageDialogService.DisplayAlertAsync(AppResources.error, result.Message, AppResources.ok);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.error, AppResources.passwordmismatch, AppResources.ok);
            }
            return;
        });
    }
}

/*
 * Entry page model shown before login; its one command pushes LoginPage onto the current stack, so
 * Back returns here.
 */
using GarreTra.Mobile.Models;
using Prism.Commands;
using Prism.Navigation;
using System;

namespace GarreTra.Mobile.ViewModels.Onboarding
{
    public class PreLoginPageViewModel: ViewModelBase
    {
        private readonly INavigationService _navigationService;
        public PreLoginPageViewModel(INavigationService navigationService)
        {
            this._navigationService = navigationService;
        }
        public DelegateCommand GoToLogin
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    await _navigationService.NavigateAsync("LoginPage");
                });
            }
        }
    }
}

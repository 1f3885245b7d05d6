/*
 * Shows instruction text passed in under the "instructions" navigation key and closes by
 * navigating back.
 */
using Prism.Commands;
using Prism.Navigation;
using System;

namespace GarreTra.Mobile.ViewModels.VideoManagement
{
    public class InstructionDialogViewModel : ViewModelBase
    {
        private string instructions = null;

        public string Instructions
        {
            get => instructions;
            set => SetProperty(ref instructions, value);
        }

        public DelegateCommand CloseCommand { get; }

        public InstructionDialogViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // A failed back navigation is only written to the console, so the dialog stays open.
            CloseCommand = new DelegateCommand(async () =>
            {
                var  res = await _navigationService.GoBackAsync();
                if(!res.Success)
                {
                    Console.WriteLine(res.Exception);
                }
            });
        }
        private INavigationService _navigationService;

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            Instructions = parameters.GetValue<string>("instructions");
        }
    }
}

/*
 * Hosts three child view models for the challenge tabs, all sharing this page's navigation, dialog
 * and challenge services, and loads data only for the selected tab. Setting SelectedViewModelIndex
 * stores the index and then runs the matching child's LoadDataCommand: 0 is ongoing, 1 is winners,
 * 2 is jury, and any other value falls back to ongoing. Navigating here with a "mode" parameter of
 * "winners" selects index 1, which triggers the winners load.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Prism.Services;
namespace GarreTra.Mobile.ViewModels.Challenges
{
    public class ChallengesTabViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IChallengeService _challengeService;
        private int _selectedViewModelIndex;

        public ChallengesTabViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IChallengeService challengeService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _challengeService = challengeService;
            OngoingViewModel = new Challenges.OngoingViewModel(navigationService, pageDialogService, challengeService);
            WinnersViewModel = new Challenges.WinnersViewModel(navigationService, pageDialogService, challengeService);
            JuryViewModel = new Challenges.JuryViewModel(navigationService, pageDialogService, challengeService);

        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Any other mode value, or no mode at all, leaves the index as it was and starts no
            // load here.
            if (parameters.TryGetValue("mode", out string mode))
            {
                if (mode == "winners")
                    SelectedViewModelIndex = 1;
            }
        }
        void LoadVM()
        {
            switch (_selectedViewModelIndex)
            {
                case 0:
                    OngoingViewModel.LoadDataCommand.Execute(null);
                    break;
                case 1:
                    WinnersViewModel.LoadDataCommand.Execute(null);
                    break;
                case 2:
                    JuryViewModel.LoadDataCommand.Execute(null);
                    break;
                default:
                    OngoingViewModel.LoadDataCommand.Execute(null);
                    break;
            }
        }
        public OngoingViewModel OngoingViewModel { get; }
        public WinnersViewModel WinnersViewModel { get; }
        public JuryViewModel JuryViewModel { get; }

        public DelegateCommand BackCommand => new DelegateCommand(async () =>
        {
            await _navigationService.GoBackAsync();
        });


        public int SelectedViewModelIndex
        {
            get { return _selectedViewModelIndex; }
            set
            {
                // LoadVM runs even when SetProperty finds the value unchanged, so reselecting a
                // tab reloads it; for example, setting 2 twice runs the jury load twice.
                SetProperty(ref _selectedViewModelIndex, value);
                LoadVM();
            }

        }
    }
}

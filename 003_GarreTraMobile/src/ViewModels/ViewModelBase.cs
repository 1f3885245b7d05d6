/*
 * Holds the busy, title and error state that the view models share as bindable properties, and
 * implements the navigation and lifecycle interfaces with empty virtual hooks for subclasses to
 * override. RefreshCommand calls the overridable RefreshPage, and assigning Response drives
 * ShowErrorView, so a subclass only has to assign an error result to show or hide the error view.
 */
using GarreTra.Mobile.Helpers;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;

namespace GarreTra.Mobile.ViewModels
{
    public class ViewModelBase : BindableBase, IInitialize, INavigationAware, IDestructible
    {

        private bool isRefreshEnabled = true;
        private bool showErrorView = false;
        /// <summary>
        /// Virtual so that a subclass can also raise notifications for properties derived from it.
        /// </summary>
        public virtual bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public bool IsRefreshEnabled
        {
            get => isRefreshEnabled;
            set => SetProperty(ref isRefreshEnabled, value);
        }

        public ViewModelBase()
        {
            // Created once here and dispatched to the virtual RefreshPage, so a subclass override
            // is used without rebinding the command.
            RefreshCommand = new DelegateCommand(RefreshPage);
        }

        /// <summary>
        /// Refresh page contens
        /// </summary>

        public DelegateCommand RefreshCommand { get; }

        public virtual void RefreshPage()
        {
        }

        private bool isBusy;
        private string _title;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        private ExceptionResponse response;

        public bool ShowErrorView
        {
            get => showErrorView;
            set => SetProperty(ref showErrorView, value);
        }

        public ExceptionResponse Response
        {
            get => response;
            set
            {
                // ShowErrorView is set after SetProperty even when the value is unchanged, so
                // assigning the same non-null response again shows the error view again.
                SetProperty(ref response, value);
                if (response != null)
                    ShowErrorView = true;
                else
                    ShowErrorView = false;
            }
        }

        public virtual void Initialize(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        public virtual void Destroy()
        {

        }

        /// <summary>
        /// Hides the error view but leaves Response as it is; the next assignment of a non-null
        /// Response shows the view again.
        /// </summary>
        public DelegateCommand CloseErrorCommand
        {
            get => new DelegateCommand(() =>
            {
                ShowErrorView = false;
            });
        }
    }
}

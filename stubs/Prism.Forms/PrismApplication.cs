// Stand-in for Prism (MVVM framework): PrismApplication (container set-up, RegisterTypes, OnInitialized,
// the first navigation) and IPlatformInitializer.
using System.Linq;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>
    /// Registers the types of the platform (Android head) before the app's own.
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>
    /// An Xamarin.Forms Application whose pages and view models come from the container.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        readonly PrismContainer _container = new PrismContainer();

        /// <summary>
        /// Registers the built-in services, then the platform's and the app's types, then calls OnInitialized.
        /// </summary>
        protected PrismApplication(IPlatformInitializer platformInitializer)
        {
            ContainerLocator.Current = _container;
            _container.RegisterFactory<INavigationService>(_ => new PageNavigationService(_container, null));
            _container.RegisterSingleton<IPageDialogService, PageDialogService>();
            _container.RegisterSingleton<IDialogService, DialogService>();
            platformInitializer?.RegisterTypes(_container);
            RegisterTypes(_container);
            NavigationService = new PageNavigationService(_container, null);
            ModalPopped += PageNavigationService.OnModalPopped;
            OnInitialized();
        }

        /// <summary>
        /// Navigation from the page on screen (the app's first navigation starts here).
        /// </summary>
        public INavigationService NavigationService { get; }

        /// <summary>
        /// The page on screen: the top modal page, else the main page; inside a NavigationPage its current page.
        /// </summary>
        internal static Page CurrentPage
        {
            get
            {
                var page = Current?.MainPage;
                return PageNavigationService.Visible(page?.Navigation.ModalStack.LastOrDefault() ?? page);
            }
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

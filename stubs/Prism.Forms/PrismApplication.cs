// Stand-in for Prism (MVVM framework): PrismApplication (container set-up, RegisterTypes, OnInitialized,
// the first navigation) and IPlatformInitializer.
// Device hooks: PrismApplication.CurrentPage (the page on screen) and PrismApplication.CurrentPageChanged
// (raised after a navigation or a hardware-back pop changed it).
using System;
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
        static readonly object _announceLock = new object();
        static Page _announced;
        readonly PrismContainer _container = new PrismContainer();

        protected PrismApplication() : this(null)
        {
        }

        /// <summary>
        /// Registers the built-in services, then the platform's and the app's types, then calls OnInitialized.
        /// </summary>
        protected PrismApplication(IPlatformInitializer platformInitializer)
        {
            ContainerLocator.Current = _container;
            _container.RegisterFactory<INavigationService>(_ => new PageNavigationService(_container, null));
            _container.RegisterSingleton<IPageDialogService, PageDialogService>();
            _container.RegisterSingleton<IDialogService, DialogService>();
            _container.RegisterInstance<IContainerProvider>(_container);
            _container.RegisterForNavigation<NavigationPage>();
            platformInitializer?.RegisterTypes(_container);
            RegisterTypes(_container);
            NavigationService = new PageNavigationService(_container, null);
            ModalPopped += PageNavigationService.OnModalPopped;
            OnInitialized();
        }

        public IContainerProvider Container => _container;

        /// <summary>
        /// Navigation from the page on screen (the app's first navigation starts here).
        /// </summary>
        public INavigationService NavigationService { get; protected set; }

        /// <summary>
        /// Device hook: the page on screen: the top modal page, else the main page; inside a NavigationPage
        /// its current page.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                var page = Current?.MainPage;
                page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
                while (page is NavigationPage navigation && navigation.CurrentPage != null)
                {
                    page = navigation.CurrentPage;
                }
                return page;
            }
        }

        /// <summary>
        /// Device hook: raised with the page on screen after a navigation changed it.
        /// </summary>
        public static event Action<Page> CurrentPageChanged;

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        internal static void AnnounceCurrentPage()
        {
            var page = CurrentPage;
            lock (_announceLock)
            {
                if (page == null || ReferenceEquals(page, _announced))
                {
                    return;
                }
                _announced = page;
            }
            CurrentPageChanged?.Invoke(page);
        }
    }
}

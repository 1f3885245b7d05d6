// Stand-in for Prism (MVVM framework): INavigationService, one per page. Absolute URIs
// (`scheme:///NavigationPage/A/B`, `/NavigationPage/A`) make a new root; relative ones (`A`, `A/B`,
// `../../A`) push onto the page's NavigationPage (modally when there is none, or for a PopupPage).
// Runs the view-model lifecycle: Initialize, OnNavigatedFrom/OnNavigatedTo, Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigation from the page the service belongs to.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Only these four members exist in this stub, while Prism's INavigationService also has
        /// overloads that take a Uri and that pass parameters when going back.
        /// </summary>
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackToRootAsync();
    }

    internal sealed class PageNavigationService : INavigationService
    {
        /// <summary>
        /// Pages this service removes itself; Popped/ModalPopped for them is not a hardware back.
        /// </summary>
        static readonly HashSet<Page> _leaving = new HashSet<Page>();
        readonly PrismContainer _container;
        readonly Element _owner;

        /// <summary>
        /// owner: the page (or a view on it) the service navigates from; null means the page on screen.
        /// </summary>
        internal PageNavigationService(PrismContainer container, Element owner)
        {
            _container = container;
            _owner = owner;
        }

        Page Page
        {
            get
            {
                for (var element = _owner; element != null; element = element.Parent)
                {
                    if (element is Page page)
                    {
                        return page;
                    }
                }
                return PrismApplication.CurrentPage;
            }
        }

        static Application App => Application.Current ?? throw new InvalidOperationException("There is no running application.");

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            return RunAsync(() =>
            {
                var uri = name?.Trim() ?? throw new ArgumentNullException(nameof(name));
                var scheme = uri.IndexOf("://", StringComparison.Ordinal);
                var absolute = scheme >= 0 || uri.StartsWith("/");
                var segments = (scheme >= 0 ? uri.Substring(scheme + 3) : uri).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length == 0)
                {
                    throw new ArgumentException($"The URI '{name}' names no page.");
                }
                var p = NavigationParameters.For(parameters, NavigationMode.New);
                return absolute || App.MainPage == null ? NavigateRootAsync(segments, p) : NavigateRelativeAsync(segments, p);
            });
        }

        public Task<INavigationResult> GoBackAsync()
        {
            return RunAsync(() => GoBackOnceAsync(NavigationParameters.For(null, NavigationMode.Back)));
        }

        public Task<INavigationResult> GoBackToRootAsync()
        {
            return RunAsync(async () =>
            {
                var p = NavigationParameters.For(null, NavigationMode.Back);
                var navigation = NavigationPageOf(Page) ?? throw new InvalidOperationException("The page is not in a NavigationPage.");
                var removed = navigation.Navigation.NavigationStack.Skip(1).Reverse().ToList();
                if (removed.Count == 0)
                {
                    return;
                }
                await LeaveAsync(removed, () => navigation.PopToRootAsync());
                NavigatedFrom(removed[0], p);
                NavigatedTo(navigation.RootPage, p);
                removed.ForEach(Destroy);
            });
        }

        /// <summary>
        /// Failures become the result.
        /// </summary>
        static async Task<INavigationResult> RunAsync(Func<Task> navigation)
        {
            try
            {
                await navigation();
                return new NavigationResult();
            }
            catch (Exception e)
            {
                return new NavigationResult(e);
            }
        }

        async Task NavigateRootAsync(string[] segments, NavigationParameters p)
        {
            var app = App;
            var from = PrismApplication.CurrentPage;
            var old = app.MainPage == null ? new List<Page>() : new[] { app.MainPage }.Concat(app.MainPage.Navigation.ModalStack).ToList();
            var pages = await CreatePagesAsync(segments, p);
            while (app.MainPage != null && app.MainPage.Navigation.ModalStack.Count > 0)
            {
                await LeaveAsync(new[] { app.MainPage.Navigation.ModalStack.Last() }, () => app.MainPage.Navigation.PopModalAsync(false));
            }
            app.MainPage = pages[0];
            foreach (var modal in pages.Skip(1))
            {
                await app.MainPage.Navigation.PushModalAsync(modal, false);
            }
            Shown(from, pages, p);
            old.AsEnumerable().Reverse().ToList().ForEach(Destroy);
        }

        async Task NavigateRelativeAsync(string[] segments, NavigationParameters p)
        {
            var up = segments.TakeWhile(s => s == "..").Count();
            if (up == segments.Length)
            {
                for (var i = 0; i < up; i++)
                {
                    await GoBackOnceAsync(NavigationParameters.For(p, NavigationMode.Back));
                }
                return;
            }
            var app = App;
            var page = Page;
            var from = PrismApplication.CurrentPage;
            var navigation = IsPopup(page) ? null : NavigationPageOf(page);
            var pages = await CreatePagesAsync(segments.Skip(up), p);
            var removed = new List<Page>();
            if (navigation != null)
            {
                removed.AddRange(navigation.Navigation.NavigationStack.Reverse().Take(up));
            }
            for (var i = 0; navigation == null && i < up && app.MainPage.Navigation.ModalStack.Count > 0; i++)
            {
                var modal = app.MainPage.Navigation.ModalStack.Last();
                await LeaveAsync(new[] { modal }, () => app.MainPage.Navigation.PopModalAsync(false));
                removed.Add(modal);
            }
            foreach (var next in pages)
            {
                if (navigation != null && !(next is NavigationPage) && !IsPopup(next))
                {
                    await navigation.PushAsync(next);
                }
                else
                {
                    await app.MainPage.Navigation.PushModalAsync(next);
                }
            }
            if (navigation != null)
            {
                removed.ForEach(r => navigation.Navigation.RemovePage(r));
            }
            Shown(from, pages, p);
            removed.ForEach(Destroy);
        }

        async Task GoBackOnceAsync(NavigationParameters p)
        {
            var app = App;
            var page = Page ?? throw new InvalidOperationException("There is no page to go back from.");
            var navigation = IsPopup(page) ? null : NavigationPageOf(page);
            var modals = app.MainPage.Navigation.ModalStack;
            Page removed;
            Page revealed;
            if (navigation != null && navigation.StackDepth > 1)
            {
                removed = navigation.CurrentPage;
                await LeaveAsync(new[] { removed }, () => navigation.PopAsync());
                revealed = navigation.CurrentPage;
            }
            else if (modals.Contains(page) || (navigation != null && modals.Contains(navigation)))
            {
                removed = modals.Last();
                await LeaveAsync(new[] { removed }, () => app.MainPage.Navigation.PopModalAsync());
                revealed = PrismApplication.CurrentPage;
            }
            else
            {
                throw new InvalidOperationException("There is no page to go back to.");
            }
            NavigatedFrom(removed, p);
            NavigatedTo(revealed, p);
            Destroy(removed);
        }

        /// <summary>
        /// Creates the pages of the segments (view models initialized); the pages after a NavigationPage go into it.
        /// </summary>
        async Task<List<Page>> CreatePagesAsync(IEnumerable<string> segments, INavigationParameters p)
        {
            var pages = new List<Page>();
            NavigationPage host = null;
            foreach (var segment in segments)
            {
                if (segment == "..")
                {
                    throw new ArgumentException("'..' may only lead a relative URI.");
                }
                var page = _container.CreatePage(segment);
                if (page is NavigationPage created)
                {
                    created.Popped += OnPopped;
                }
                (ViewModelOf(page) as IInitialize)?.Initialize(p);
                if (host != null && !(page is NavigationPage) && !IsPopup(page))
                {
                    await host.PushAsync(page, false);
                }
                else
                {
                    pages.Add(page);
                    host = page as NavigationPage;
                }
            }
            return pages;
        }

        static async Task LeaveAsync(IEnumerable<Page> pages, Func<Task> remove)
        {
            var leaving = pages.ToList();
            lock (_leaving)
            {
                leaving.ForEach(l => _leaving.Add(l));
            }
            try
            {
                await remove();
            }
            finally
            {
                lock (_leaving)
                {
                    leaving.ForEach(l => _leaving.Remove(l));
                }
            }
        }

        static bool IsLeaving(Page page)
        {
            lock (_leaving)
            {
                return _leaving.Contains(page);
            }
        }

        /// <summary>
        /// The hardware back button popped a page of a NavigationPage this service created.
        /// </summary>
        static void OnPopped(object sender, NavigationEventArgs e)
        {
            if (IsLeaving(e.Page))
            {
                return;
            }
            var p = NavigationParameters.For(null, NavigationMode.Back);
            NavigatedFrom(e.Page, p);
            NavigatedTo(((NavigationPage)sender).CurrentPage, p);
            Destroy(e.Page);
        }

        /// <summary>
        /// A modal page was closed by someone other than this service (the hardware back button).
        /// </summary>
        internal static void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (IsLeaving(e.Modal))
            {
                return;
            }
            var p = NavigationParameters.For(null, NavigationMode.Back);
            NavigatedFrom(e.Modal, p);
            NavigatedTo(PrismApplication.CurrentPage, p);
            Destroy(e.Modal);
        }

        /// <summary>
        /// OnNavigatedFrom/OnNavigatedTo for each newly shown page in turn (the pages of a NavigationPage too).
        /// </summary>
        static void Shown(Page from, IEnumerable<Page> pages, INavigationParameters p)
        {
            var previous = from;
            foreach (var page in pages.SelectMany(x => x is NavigationPage n ? n.Navigation.NavigationStack : new[] { x }))
            {
                NavigatedFrom(previous, p);
                NavigatedTo(page, p);
                previous = page;
            }
        }

        /// <summary>
        /// This stub calls OnNavigatedFrom and OnNavigatedTo only on the view model, while Prism
        /// also calls them on the page itself when the page implements the interface.
        /// </summary>
        static void NavigatedFrom(Page page, INavigationParameters p) => (ViewModelOf(Visible(page)) as INavigationAware)?.OnNavigatedFrom(p);

        static void NavigatedTo(Page page, INavigationParameters p) => (ViewModelOf(Visible(page)) as INavigationAware)?.OnNavigatedTo(p);

        static void Destroy(Page page)
        {
            if (page is NavigationPage navigation)
            {
                navigation.Popped -= OnPopped;
                // This stub destroys only a NavigationPage's stacked pages, then returns without
                // calling Destroy on the NavigationPage's own view model. Prism destroys the
                // children first and then the page and its view model, and it also clears the
                // page's behaviors and binding context.
                navigation.Navigation.NavigationStack.Reverse().ToList().ForEach(Destroy);
                return;
            }
            (ViewModelOf(page) as IDestructible)?.Destroy();
        }

        /// <summary>
        /// The page itself, or inside a NavigationPage its current page.
        /// </summary>
        internal static Page Visible(Page page)
        {
            while (page is NavigationPage navigation && navigation.CurrentPage != null)
            {
                page = navigation.CurrentPage;
            }
            return page;
        }

        /// <summary>
        /// The page's own view model (not one it inherits from its parent), or null.
        /// </summary>
        static object ViewModelOf(Page page)
        {
            return page?.BindingContext != null && !ReferenceEquals(page.BindingContext, page.Parent?.BindingContext) ? page.BindingContext : null;
        }

        static NavigationPage NavigationPageOf(Element element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element is NavigationPage navigation)
                {
                    return navigation;
                }
            }
            return null;
        }

        /// <summary>
        /// A Rg.Plugins.Popup page (recognised by a base type named PopupPage) is shown modally.
        /// </summary>
        static bool IsPopup(Page page)
        {
            for (var type = page?.GetType(); type != null; type = type.BaseType)
            {
                if (type.Name == "PopupPage")
                {
                    return true;
                }
            }
            return false;
        }
    }
}

// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and Platform: LoadApplication puts the
// app on the phone's screen. The page on screen is the top of the main page's modal and navigation stacks;
// when it changes it gets Appearing (the old one Disappearing), and each of its elements is enabled on the
// platform and, where a renderer is exported for its type, gets that renderer with a native control; the page
// is laid out to fill the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.OS;
using AContext = global::Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            Platform.Load(this, application);
        }
    }

    public static class Platform
    {
        static readonly Dictionary<Type, Type> _rendererTypes = new Dictionary<Type, Type>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static Application _application;
        static AContext _context;

        /// <summary>
        /// The phone's screen (density-independent pixels): the page on screen is laid out to fill it.
        /// </summary>
        public static readonly Rectangle Screen = new Rectangle(0, 0, 360, 640);

        /// <summary>
        /// The page on screen.
        /// </summary>
        public static Page ShownPage { get; private set; }

        /// <summary>
        /// Raised on the main thread each time another page comes on screen.
        /// </summary>
        public static event Action<Page> PageShown;

        public static IVisualElementRenderer GetRenderer(VisualElement element) => element != null && _renderers.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void Register(Type elementType, Type rendererType) => _rendererTypes[elementType] = rendererType;

        internal static void Load(AContext context, Application application)
        {
            if (_application == null)
            {
                Looper.MainLooper.Idle += Refresh;
            }
            else
            {
                Watch(_application, false);
            }
            _application = application;
            _context = context;
            ShownPage = null;
            Watch(application, true);
            Looper.MainLooper.Post(application.SendStart);
        }

        static void Watch(Application application, bool on)
        {
            if (on)
            {
                application.DescendantAdded += OnChanged;
                application.DescendantRemoved += OnChanged;
                application.ModalPushed += OnChanged;
                application.ModalPopped += OnChanged;
                application.PropertyChanged += OnChanged;
            }
            else
            {
                application.DescendantAdded -= OnChanged;
                application.DescendantRemoved -= OnChanged;
                application.ModalPushed -= OnChanged;
                application.ModalPopped -= OnChanged;
                application.PropertyChanged -= OnChanged;
            }
        }

        /// <summary>
        /// A change on the main thread is looked at when the loop goes idle; one from elsewhere wakes it.
        /// </summary>
        static void OnChanged(object sender, EventArgs e)
        {
            if (!Looper.MainLooper.IsCurrentThread)
            {
                Looper.MainLooper.Post(Refresh);
            }
        }

        static Page TopPage()
        {
            var modals = _application.NavigationProxy.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : _application.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null && container.CurrentPage != page)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        static void Refresh()
        {
            var page = _application == null ? null : TopPage();
            if (page == null)
            {
                return;
            }
            foreach (var element in page.Descendants().Prepend(page).OfType<VisualElement>().ToList())
            {
                Attach(element);
            }
            if (page.Bounds != Screen)
            {
                page.Layout(Screen);
            }
            if (page == ShownPage)
            {
                return;
            }
            var oldPage = ShownPage;
            ShownPage = page;
            oldPage?.SendDisappearing();
            page.SendAppearing();
            PageShown?.Invoke(page);
        }

        static void Attach(VisualElement element)
        {
            if (!element.IsPlatformEnabled)
            {
                element.IsPlatformEnabled = true;
            }
            if (_renderers.TryGetValue(element, out _))
            {
                return;
            }
            for (var type = element.GetType(); type != null; type = type.BaseType)
            {
                if (_rendererTypes.TryGetValue(type, out var rendererType))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, _context);
                    _renderers.Add(element, renderer);
                    renderer.SetElement(element);
                    return;
                }
            }
        }
    }
}

// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and Platform: LoadApplication puts the
// app on the phone's screen. The page on screen is the top of the main page's modal and navigation stacks;
// when it changes it gets Appearing (the old one Disappearing), and each of its elements is enabled on the
// platform and gets its renderer (the exported one for its type, with a native control); the page is laid out
// to fill the screen. Elements of pages that leave the screen's stacks lose their renderer again.
using System;
using System.Collections.Generic;
using System.Linq;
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
        static readonly List<Page> _rendered = new List<Page>();
        static Application _application;
        static AContext _context;

        /// <summary>
        /// The page on screen.
        /// </summary>
        public static Page ShownPage { get; private set; }

        /// <summary>
        /// Raised on the main thread each time another page comes on screen.
        /// </summary>
        public static event Action<Page> PageShown;

        /// <summary>
        /// The renderer of an element on screen; the element sees it set and cleared as its "Renderer" property.
        /// </summary>
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element?.GetValue(RendererProperty);

        internal static void Register(Type elementType, Type rendererType) => _rendererTypes[elementType] = rendererType;

        internal static void Load(AContext context, Application application)
        {
            if (_application == null)
            {
                Looper.MainLooper.MessageHandled += Refresh;
            }
            else
            {
                Watch(_application, false);
                Unrender(_rendered.ToList());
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
        /// A change on the main thread is looked at when its message ends; one from elsewhere wakes the loop.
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
            if (!_rendered.Contains(page))
            {
                _rendered.Add(page);
            }
            var stacks = _application.NavigationProxy.ModalStack.Prepend(_application.MainPage).ToList();
            Unrender(_rendered.Where(p => !stacks.Any(root => root == p || root.Navigation.NavigationStack.Contains(p))).ToList());
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            if (page.Bounds != screen)
            {
                page.Layout(screen);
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
            if (GetRenderer(element) != null)
            {
                return;
            }
            var type = element.GetType();
            while (type != null && !_rendererTypes.ContainsKey(type))
            {
                type = type.BaseType;
            }
            var renderer = type == null ? new VisualElementRenderer() : (IVisualElementRenderer)Activator.CreateInstance(_rendererTypes[type], _context);
            renderer.SetElement(element);
            element.SetValue(RendererProperty, renderer);
        }

        static void Unrender(List<Page> pages)
        {
            foreach (var page in pages)
            {
                _rendered.Remove(page);
                foreach (var element in page.Descendants().Prepend(page).OfType<VisualElement>())
                {
                    element.ClearValue(RendererProperty);
                }
            }
        }

        /// <summary>
        /// The renderer of an element that draws no native view of its own (layouts, pages, custom views).
        /// </summary>
        class VisualElementRenderer : IVisualElementRenderer
        {
            public global::Android.Views.View View => null;

            public void SetElement(VisualElement element)
            {
            }
        }
    }
}

// Stand-in for Sharpnado.Presentation.Forms' LazyView (a view that builds its content when first shown):
// ChallengeTab puts one per tab into a ViewSwitcher, so a tab's view and its bindings are only built once
// the user opens that tab.
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews
{
    /// <summary>
    /// Builds its Content when it first becomes the shown child of a ViewSwitcher. The built view inherits
    /// the LazyView's BindingContext.
    /// </summary>
    public abstract class LazyView : ContentView
    {
        private bool _isLoaded;

        /// <summary>
        /// Creates the content once; later calls do nothing.
        /// </summary>
        internal void LoadView()
        {
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;
            Content = CreateView();
        }

        protected abstract View CreateView();
    }

    /// <summary>
    /// A LazyView whose content is a new TView.
    /// </summary>
    public class LazyView<TView> : LazyView
        where TView : View, new()
    {
        protected override View CreateView() => new TView();
    }
}

// Stand-in for Sharpnado.Presentation.Forms' LazyView (a view that builds its content when first shown):
// ChallengeTab puts one per tab into a ViewSwitcher, so a tab's view and its bindings are only built once
// the user opens that tab.
using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews
{
    /// <summary>
    /// Builds its Content on first show: when it becomes the shown child of a ViewSwitcher, or when it is
    /// placed visible anywhere else. The built view inherits the LazyView's BindingContext.
    /// </summary>
    public abstract class LazyView : ContentView
    {
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Creates the content once; later calls do nothing.
        /// </summary>
        public void LoadView()
        {
            if (IsLoaded)
            {
                return;
            }
            IsLoaded = true;
            Content = CreateView();
        }

        protected abstract View CreateView();

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && !(Parent is ViewSwitcher) && IsVisible)
            {
                LoadView();
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsVisibleProperty.PropertyName && IsVisible && Parent != null)
            {
                LoadView();
            }
        }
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

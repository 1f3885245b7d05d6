// Stand-in for Sharpnado.Presentation.Forms' ViewSwitcher (a layout that shows one of its children):
// ChallengeTab binds its SelectedIndex two-way to the view model and to the TabHostView.
using Sharpnado.Presentation.Forms.CustomViews;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews.Tabs
{
    /// <summary>
    /// Stacks its children in one cell and shows only the child at SelectedIndex (none while it is -1);
    /// a LazyView child builds its view when it is shown.
    /// </summary>
    public class ViewSwitcher : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(ViewSwitcher), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ViewSwitcher)bindable).ShowSelected());

        public static readonly BindableProperty AnimateProperty =
            BindableProperty.Create(nameof(Animate), typeof(bool), typeof(ViewSwitcher), true);

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// Whether a renderer fades between children (nothing is drawn here).
        /// </summary>
        public bool Animate
        {
            get => (bool)GetValue(AnimateProperty);
            set => SetValue(AnimateProperty, value);
        }

        protected override void OnAdded(View view)
        {
            base.OnAdded(view);
            ShowSelected();
        }

        private void ShowSelected()
        {
            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                child.IsVisible = i == SelectedIndex;
                if (child.IsVisible && child is LazyView lazyView)
                {
                    lazyView.LoadView();
                }
            }
        }
    }
}

// Stand-in for Sharpnado.Presentation.Forms' TabHostView and UnderlinedTabItem (a tab bar): tapping a tab
// item (its TapGestureRecognizer) selects its index; ChallengeTab binds SelectedIndex two-way to the ViewSwitcher.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews.Tabs
{
    /// <summary>
    /// A row of tabs, one column each; SelectedIndex is the selected tab (-1: none).
    /// </summary>
    public class TabHostView : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(TabHostView), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((TabHostView)bindable).MarkSelected());

        public TabHostView()
        {
            ColumnSpacing = 0;
            Tabs.CollectionChanged += OnTabsChanged;
        }

        public ObservableCollection<UnderlinedTabItem> Tabs { get; } = new ObservableCollection<UnderlinedTabItem>();

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        private void OnTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Children.Clear();
            ColumnDefinitions.Clear();
            for (var i = 0; i < Tabs.Count; i++)
            {
                var tab = Tabs[i];
                if (tab.SelectTap == null)
                {
                    tab.SelectTap = new TapGestureRecognizer();
                    tab.GestureRecognizers.Add(tab.SelectTap);
                }
                tab.SelectTap.Command = new Command(() => SelectedIndex = Tabs.IndexOf(tab));
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                Children.Add(tab, i, 0);
            }
            MarkSelected();
        }

        private void MarkSelected()
        {
            for (var i = 0; i < Tabs.Count; i++)
            {
                Tabs[i].IsSelected = i == SelectedIndex;
            }
        }
    }

    /// <summary>
    /// A tab showing a label, underlined while selected (or always, with UnderlineAllTab).
    /// </summary>
    public class UnderlinedTabItem : ContentView
    {
        public static readonly BindableProperty IsSelectedProperty = Create(nameof(IsSelected), typeof(bool), false);

        public static readonly BindableProperty LabelProperty = Create(nameof(Label), typeof(string), null);

        public static readonly BindableProperty FontFamilyProperty = Create(nameof(FontFamily), typeof(string), null);

        public static readonly BindableProperty LabelSizeProperty = Create(nameof(LabelSize), typeof(double), 14d);

        public static readonly BindableProperty UnselectedLabelColorProperty = Create(nameof(UnselectedLabelColor), typeof(Color), Color.Gray);

        public static readonly BindableProperty SelectedTabColorProperty = Create(nameof(SelectedTabColor), typeof(Color), Color.Black);

        public static readonly BindableProperty UnderlineAllTabProperty = Create(nameof(UnderlineAllTab), typeof(bool), true);

        private readonly Label _label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };

        /// <summary>
        /// The underline is always 2 high here, while Sharpnado's UnderlinedTabItem sets its height
        /// through an UnderlineHeight property.
        /// </summary>
        private readonly BoxView _underline = new BoxView { HeightRequest = 2, VerticalOptions = LayoutOptions.End };

        public UnderlinedTabItem()
        {
            Content = new Grid { Children = { _label, _underline } };
            OnAppearanceChanged();
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        internal TapGestureRecognizer SelectTap { get; set; }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public double LabelSize
        {
            get => (double)GetValue(LabelSizeProperty);
            set => SetValue(LabelSizeProperty, value);
        }

        public Color UnselectedLabelColor
        {
            get => (Color)GetValue(UnselectedLabelColorProperty);
            set => SetValue(UnselectedLabelColorProperty, value);
        }

        public Color SelectedTabColor
        {
            get => (Color)GetValue(SelectedTabColorProperty);
            set => SetValue(SelectedTabColorProperty, value);
        }

        public bool UnderlineAllTab
        {
            get => (bool)GetValue(UnderlineAllTabProperty);
            set => SetValue(UnderlineAllTabProperty, value);
        }

        private void OnAppearanceChanged()
        {
            _label.Text = Label;
            _label.FontFamily = FontFamily;
            _label.FontSize = LabelSize;
            _label.TextColor = IsSelected ? SelectedTabColor : UnselectedLabelColor;
            _underline.Color = SelectedTabColor;
            _underline.IsVisible = IsSelected || UnderlineAllTab;
        }

        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(UnderlinedTabItem), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((UnderlinedTabItem)bindable).OnAppearanceChanged());
    }
}

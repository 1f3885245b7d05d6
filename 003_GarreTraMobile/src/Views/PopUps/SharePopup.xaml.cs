/*
 * A Xamarin.Forms content view that exposes one bindable boolean, ShouldShowReport, and loads its
 * paired XAML layout when constructed.
 */
using Xamarin.Forms;

namespace GarreTra.Mobile.Views.PopUps
{
    public partial class SharePopup : ContentView
    {
        #region Bindable Properties

        /// <summary>
        /// Defaults to true, and OneWay binding means values flow from the bound source into this
        /// view but are never written back.
        /// </summary>
        public static readonly BindableProperty ShouldShowReportProperty =
            BindableProperty.Create(
                nameof(ShouldShowReport),
                typeof(bool),
                typeof(SharePopup),
                true,
                BindingMode.OneWay);

        #endregion

        #region Properties

        public bool ShouldShowReport
        {
            get => (bool)GetValue(ShouldShowReportProperty);
            set => SetValue(ShouldShowReportProperty, value);
        }

        #endregion

        public SharePopup()
        {
            // Builds the view from its XAML markup, so named elements from that markup exist only
            // after this call.
            InitializeComponent();
        }
    }
}

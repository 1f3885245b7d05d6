/*
 * Code-behind for a profile page whose two tap handlers give focus to a date picker and a
 * nationality picker, so each tap opens that picker.
 */
using GarreTra.Mobile.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Profile
{
    public partial class UpdateInfo : ContentPage
    {
        public UpdateInfo()
        {
            // Creates the controls declared in XAML; DatePickerCont and NationalityPicker stay
            // null until this call runs.
            InitializeComponent();
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            DatePickerCont.Focus();
        }

        private void TapGestureRecognizer_Tapped_1(object sender, System.EventArgs e)
        {
            NationalityPicker.Focus();
        }
    }
}

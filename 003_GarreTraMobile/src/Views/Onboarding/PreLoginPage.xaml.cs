/*
 * Xamarin.Forms page whose layout comes entirely from its XAML markup, adding no behavior of its
 * own.
 */
using Xamarin.Forms;
using Octane.Xamarin.Forms.VideoPlayer;

namespace GarreTra.Mobile.Views.Onboarding
{
    public partial class PreLoginPage : ContentPage
    {
        public PreLoginPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
			base.OnAppearing();
		}
	}

}

/*
 * Code-behind for a XAML page that only builds its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		public LoginPage()
		{
			// Creates the controls declared in the page's XAML.
			InitializeComponent();
		}
	}
}

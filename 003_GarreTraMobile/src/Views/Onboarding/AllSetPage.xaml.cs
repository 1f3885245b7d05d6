/*
 * Onboarding page whose content is defined entirely in its build-time-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AllSetPage : ContentPage
	{
		public AllSetPage()
		{
			// Builds the page's elements from its XAML.
			InitializeComponent();
		}
	}
}

/*
 * Code-behind for a Xamarin.Forms content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Challenges
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OngoingView : ContentView
	{
		public OngoingView()
        {
            // Builds the XAML-declared elements, so it must run before they are accessed.
            InitializeComponent();
		}
	}
}

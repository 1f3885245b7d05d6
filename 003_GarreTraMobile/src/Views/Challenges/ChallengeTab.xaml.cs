/*
 * Code-behind for a Xamarin.Forms content page whose layout is declared in XAML.
 */
using Xamarin.Forms;

namespace GarreTra.Mobile.Views.Challenges
{
	public partial class ChallengeTab : ContentPage
	{
		public ChallengeTab()
		{
			// Builds the XAML-declared controls, which must exist before being accessed.
			InitializeComponent();
		}
	}
}

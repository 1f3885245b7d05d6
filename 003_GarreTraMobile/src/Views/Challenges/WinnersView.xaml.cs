/*
 * Code-behind for a Xamarin.Forms view built from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Challenges
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WinnersView : ContentView
    {
        public WinnersView()
        {
            // Creates the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

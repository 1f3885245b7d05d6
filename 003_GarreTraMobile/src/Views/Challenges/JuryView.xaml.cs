/*
 * Code-behind for a Xamarin.Forms view whose content is defined entirely in its XAML markup.
 */
using GarreTra.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Challenges
{
    public partial class JuryView : ContentView
    { 
        public JuryView()
        {
            // Builds the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

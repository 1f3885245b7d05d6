/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.VideoManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddVideo : ContentPage
    {
        public AddVideo()
        {
            // Builds the page's controls from the XAML markup; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}

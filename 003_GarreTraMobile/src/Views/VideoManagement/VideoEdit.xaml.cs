/*
 * Xamarin.Forms page whose content is defined in its XAML markup.
 */
namespace GarreTra.Mobile.Views.VideoManagement
{
    public partial class VideoEdit : Xamarin.Forms.ContentPage
    {
        public VideoEdit()
        {
            // Loads the XAML layout; its controls exist only after this call.
            InitializeComponent();
        }
    }
}

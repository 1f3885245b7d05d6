/*
 * Pauses image loading when the video list is asked to scroll, and resumes it whenever the list
 * actually scrolls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading;

namespace GarreTra.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePage : ContentPage
	{
		public HomePage()
		{
			InitializeComponent();

            // Handlers are attached after InitializeComponent, because that call creates
            // videoList.
            videoList.ScrollToRequested += VideoList_ScrollToRequested;
            videoList.Scrolled += VideoList_Scrolled;
		}

        private void VideoList_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // Any scroll event lifts the pause, including the scroll that was just requested.
            ImageService.Instance.SetPauseWork(false);
        }

        private void VideoList_ScrollToRequested(object sender, ScrollToRequestEventArgs e)
        {
            ImageService.Instance.SetPauseWork(true);
        }
    }
}

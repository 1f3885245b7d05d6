/*
 * A Xamarin.Forms page that swaps the hardware back button's default behaviour for its view
 * model's home command.
 */
using GarreTra.Mobile.ViewModels.VideoManagement;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.VideoManagement
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UploadVideo : ContentPage
	{
		public UploadVideo()
		{
			InitializeComponent();
		}

		protected override bool OnBackButtonPressed()
		{
			if (BindingContext is UploadVideoViewModel viewmodel)
			{
				viewmodel.GoHomeCommand.Execute();
			}

			// Returning true marks the press as handled, so the default page pop never happens,
			// even when the binding context is another type.
			return true;
		}
	}
}

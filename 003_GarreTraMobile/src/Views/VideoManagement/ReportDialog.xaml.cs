/*
 * Xamarin.Forms page that swaps the hardware back button's default navigation for the bound view
 * model's home command.
 */
using Prism.Events;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarreTra.Mobile.ViewModels.VideoManagement;

namespace GarreTra.Mobile.Views.VideoManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportDialog : ContentPage
    {
        public ReportDialog()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // BindingContext must be a ReportDialogViewModel, or this cast throws.
            var vm = (ReportDialogViewModel)BindingContext;
            vm.GoHomeCommand.ExecuteAsync();

            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}

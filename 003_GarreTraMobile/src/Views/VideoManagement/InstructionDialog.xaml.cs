/*
 * Code-behind for a popup page with build-time-compiled XAML; construction only loads that markup.
 */
using System.CodeDom.Compiler;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.VideoManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionDialog : PopupPage
    {
        public InstructionDialog()
        {
            // Builds the popup's controls from its XAML before anything else uses them.
            InitializeComponent();
        }
    }
}

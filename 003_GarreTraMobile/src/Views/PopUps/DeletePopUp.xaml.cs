/*
 * A content view whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeletePopUp : ContentView
    {
        public DeletePopUp()
        {
            // Builds the controls declared in the XAML; they are unset until this runs.
            InitializeComponent();
        }
    }
}

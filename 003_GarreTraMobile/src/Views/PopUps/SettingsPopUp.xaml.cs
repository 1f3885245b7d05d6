/*
 * Code-behind for a Xamarin.Forms content view whose layout comes entirely from its XAML.
 */
namespace GarreTra.Mobile.Views.PopUps
{
    using System.CodeDom.Compiler;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SettingsPopUp : ContentView
    {
	    public SettingsPopUp ()
	    {
		    // Builds the elements declared in the XAML; named elements stay null until this runs.
		    InitializeComponent ();
	    }
    }
}

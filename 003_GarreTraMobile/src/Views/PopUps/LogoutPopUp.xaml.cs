/*
 * Backs a Xamarin.Forms view whose content comes entirely from its XAML markup.
 */
using System.CodeDom.Compiler; using System.Collections.Generic; using System.Linq; using System.Reflection; using System.Threading.Tasks; using Xamarin.Forms; using Xamarin.Forms.Xaml; using Xamarin.Forms.Xaml.Diagnostics;

namespace GarreTra.Mobile.Views.PopUps
{
    public partial class LogoutPopUp : ContentView
    {
        public LogoutPopUp()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Profile
{
    /// <summary>
    /// The member's profile and own videos; the settings and logout pop-ups are shown by the view
    /// model's SettingsPopUp and LogoutPopUp flags.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
        }
    }
}

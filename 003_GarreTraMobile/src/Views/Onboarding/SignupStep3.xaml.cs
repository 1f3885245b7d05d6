/*
 * Code-behind for a signup page that builds its layout from XAML and opens one of two fixed web
 * addresses through Xamarin.Essentials Launcher when a tap gesture fires.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupStep3 : ContentPage
    {
        public SignupStep3()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event handlers must return void, so the awaited OpenAsync call is not observed by the
        /// caller.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("https://familyclips.example/terms");
        }

        async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("https://familyclips.example/privacypolicy");
        }
    }
}

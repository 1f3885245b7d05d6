/*
 * Signup page code-behind whose two tap handlers pass focus to the date and nationality pickers
 * declared in its XAML.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupStep1 : ContentPage
    {
        public SignupStep1()
        {
            // Assigns DatePickerCont and NationalityPicker, which both tap handlers use.
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            DatePickerCont.Focus();
        }

        void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {
            NationalityPicker.Focus();
        }
    }
}

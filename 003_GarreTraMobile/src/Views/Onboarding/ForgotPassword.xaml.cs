/*
 * Shows the forgot-password page, loading its web view from BaseFactory.GetForgotPassword().
 */
using GarreTra.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassword
    {
        public ForgotPassword()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates webView from the XAML.
            webView.Source = BaseFactory.GetForgotPassword();
        }
    }
}

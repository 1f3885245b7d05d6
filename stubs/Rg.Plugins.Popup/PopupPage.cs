// Stand-in for Rg.Plugins.Popup (pages shown as popups over the current page): InstructionDialog derives
// from PopupPage and is pushed and popped through Prism's navigation like a page, so PopupPage is a ContentPage.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown over the current one.
    /// </summary>
    public class PopupPage : ContentPage
    {
    }
}

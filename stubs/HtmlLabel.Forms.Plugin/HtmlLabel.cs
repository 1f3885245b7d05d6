// Stand-in for Xam.Plugin.HtmlLabel (a label whose renderer formats HTML text): the app's XAML sets only
// Label properties on it, so it is a Label. Nothing is drawn.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    /// <summary>
    /// A label whose Text is HTML.
    /// </summary>
    public class HtmlLabel : Label
    {
    }
}

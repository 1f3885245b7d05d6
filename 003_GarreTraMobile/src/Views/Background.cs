using Xamarin.Forms;

namespace GarreTra.Mobile.Views
{
    /// <summary>
    /// The page background drawn behind a list; it fills whatever space it is given.
    /// </summary>
    public class Background : View
    {
    }
}

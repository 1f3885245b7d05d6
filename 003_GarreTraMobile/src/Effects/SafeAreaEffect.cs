using Xamarin.Forms;

namespace GarreTra.Mobile.Effects
{
    /// <summary>
    /// Keeps the element clear of notches and status bars; a platform effect exported as
    /// "GarreTra.Mobile.SafeAreaEffect" does the work, and without one nothing changes.
    /// </summary>
    public class SafeAreaEffect : RoutingEffect
    {
        public SafeAreaEffect() : base("GarreTra.Mobile.SafeAreaEffect")
        {
        }
    }
}

using Xamarin.Forms;

namespace GarreTra.Mobile.CustomRenderers
{
    /// <summary>
    /// An Entry drawn without the platform's border (BorderlessEntryRenderer on Android).
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }
}

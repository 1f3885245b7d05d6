using Xamarin.Forms;

namespace GarreTra.Mobile.CustomRenderers
{
    /// <summary>
    /// A Picker drawn without the platform's border (BorderlessPickerRenderer on Android).
    /// </summary>
    public class BorderlessPicker : Picker
    {
    }
}

using Xamarin.Forms;

namespace GarreTra.Mobile.CustomRenderers
{
    /// <summary>
    /// A DatePicker drawn without the platform's border (BorderlessDatePickerRenderer on Android).
    /// </summary>
    public class BorderlessDatePicker : DatePicker
    {
    }
}

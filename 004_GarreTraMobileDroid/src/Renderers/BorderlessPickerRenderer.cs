/*
 * Renders BorderlessPicker on Android by removing the native control's background and padding and
 * aligning its text to the bottom left.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using GarreTra.Mobile.CustomRenderers;
using GarreTra.Mobile.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(BorderlessPicker), typeof(BorderlessPickerRenderer))]
namespace GarreTra.Mobile.Droid.Renderers
{
    public class BorderlessPickerRenderer : PickerRenderer
    {
        public BorderlessPickerRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // With the padding set to zero, left and bottom gravity hold the selected text against
            // the lower-left edge of the control.
            Control.Gravity = GravityFlags.Left | GravityFlags.Bottom;
            if (Control != null && Element != null)
            {
                Control.Background = null;
            }
            Control.SetPadding(0, 0, 0, 0);
        }
    }
}

/*
 * Renders BorderlessDatePicker on Android as a native date field with no background or padding,
 * with its text placed at the bottom centre.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using GarreTra.Mobile.CustomRenderers;
using GarreTra.Mobile.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(BorderlessDatePicker), typeof(BorderlessDatePickerRenderer))]
namespace GarreTra.Mobile.Droid.Renderers
{
    public class BorderlessDatePickerRenderer : DatePickerRenderer
    {
        private BorderlessDatePicker element;

        public BorderlessDatePickerRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            element = (BorderlessDatePicker)this.Element;

            // The styling runs only when both the native view and the Forms element exist, and it
            // is applied again on each later element change.
            if(Control != null && Element != null)
            {
                Control.Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
                // Clearing the background removes the underline the Android field would otherwise
                // draw.
                Control.Background = null;
                Control.SetPadding(0, 0, 0, 0);
            }
        }
    }
}

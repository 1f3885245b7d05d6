/*
 * Renders BorderlessEntry on Android by stripping the native text field's background, so the entry
 * shows no underline or border.
 */
using Android.Content;
using Android.Graphics;
using GarreTra.Mobile.CustomRenderers;
using GarreTra.Mobile.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(BorderlessEntry), typeof(BorderlessEntryRenderer))]
namespace GarreTra.Mobile.Droid.Renderers
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        public BorderlessEntryRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // This runs only on first attachment, when there is no previous element, not when the
            // renderer moves to a replacement element.
            if (e.OldElement == null)
            {
                Control.Background = null;
            }
        }
    }
}

// Stand-in for the Xamarin.Forms Android renderers: a renderer pairs a Xamarin.Forms view with a native
// Android view (Control) made when it gets its element; Entry, Picker and DatePicker draw as an EditText.
using System;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AContext = global::Android.Content.Context;

[assembly: ExportRenderer(typeof(Entry), typeof(EntryRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(PickerRenderer))]
[assembly: ExportRenderer(typeof(DatePicker), typeof(DatePickerRenderer))]
namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        /// <summary>
        /// The native views here need nothing from the context.
        /// </summary>
        protected ViewRenderer(AContext context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        global::Android.Views.View IVisualElementRenderer.View => Control;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                Control = CreateNativeControl();
            }
        }

        protected abstract TNativeView CreateNativeControl();
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(AContext context) : base(context)
        {
        }

        /// <summary>
        /// The EditText is left bare: nothing copies the Entry's text, placeholder or keyboard onto
        /// it, whereas the Xamarin.Forms EntryRenderer does this and keeps them in sync.
        /// </summary>
        protected override EditText CreateNativeControl() => new EditText();
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(AContext context) : base(context)
        {
        }

        /// <summary>
        /// No tap handler is attached, so nothing opens the item list that the Xamarin.Forms
        /// PickerRenderer shows on tap.
        /// </summary>
        protected override EditText CreateNativeControl() => new EditText();
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(AContext context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText();
    }
}

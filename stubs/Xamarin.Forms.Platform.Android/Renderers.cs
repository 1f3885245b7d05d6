// Stand-in for the Xamarin.Forms Android renderers: a renderer pairs a Xamarin.Forms view with a native
// Android view (Control) and keeps it up to date; Entry, Picker and DatePicker draw as an EditText.
using System;
using System.ComponentModel;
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
        VisualElement Element { get; }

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
        protected ViewRenderer(AContext context)
        {
            Context = context;
        }

        public AContext Context { get; }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => Control;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = (TView)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                Control = CreateNativeControl();
            }
            UpdateControl();
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => UpdateControl();

        protected abstract TNativeView CreateNativeControl();

        /// <summary>
        /// Copies what the element shows to the native view.
        /// </summary>
        protected virtual void UpdateControl()
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(AContext context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);

        protected override void UpdateControl()
        {
            if (Control != null && Element != null)
            {
                Control.Text = Element.Text;
                Control.Hint = Element.Placeholder;
            }
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(AContext context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);

        protected override void UpdateControl()
        {
            if (Control != null && Element != null)
            {
                var index = Element.SelectedIndex;
                Control.Text = index >= 0 && index < Element.Items.Count ? Element.Items[index] : null;
                Control.Hint = Element.Title;
            }
        }
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(AContext context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);

        protected override void UpdateControl()
        {
            if (Control != null && Element != null)
            {
                Control.Text = Element.Date.ToString(Element.Format);
            }
        }
    }
}

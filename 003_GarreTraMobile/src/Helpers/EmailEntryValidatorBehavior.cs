/*
 * Attaches to a BorderlessEntry, checks its text with RegexUtilities.IsValidEmail on every edit,
 * and stores the outcome in the bindable IsValid property. A change of IsValid runs
 * UpdateValidation, which paints the placeholder red when invalid and restores the colour captured
 * at attach time when valid. That colour change re-enters OnPropertyChanged and re-validates the
 * same text. IsValid then gets the value it already holds, so the change callback does not fire
 * again and the cycle stops.
 */
using GarreTra.Mobile.CustomRenderers;
using Xamarin.Forms;

namespace GarreTra.Mobile.Helpers
{
    public class EmailEntryValidatorBehavior : Behavior<BorderlessEntry>
    {
        BorderlessEntry control;
        private string _placeHolder;
        Color _placeHolderColor = Color.FromHex("#AFB3B9");

        protected override void OnAttachedTo(BorderlessEntry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
            bindable.PropertyChanged += OnPropertyChanged;

            control = bindable;
            _placeHolder = bindable.Placeholder;
            // This is read after control is set, and it is the colour that a valid state restores.
            _placeHolderColor = bindable.PlaceholderColor;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            if (RegexUtilities.IsValidEmail(e.NewTextValue))
            {
                IsValid = true;
            }
            else
            {
                IsValid = false;
            }
        }

        protected override void OnDetachingFrom(BorderlessEntry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            bindable.PropertyChanged -= OnPropertyChanged;
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Re-validates whenever PlaceholderColor changes, including the changes
            // UpdateValidation makes itself. An IsValid value set from a binding is therefore
            // replaced by the result for the current text.
            if (e.PropertyName == Entry.PlaceholderColorProperty.PropertyName)
            {
                if (control != null)
                {
                    if (RegexUtilities.IsValidEmail(control.Text))
                    {
                        IsValid = true;
                    }
                    else
                    {
                        IsValid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to true, so an untouched entry is shown as valid. TwoWay lets a bound view
        /// model read the result and also set it.
        /// </summary>
        public static BindableProperty IsValidProperty =
        BindableProperty.Create("IsValid", typeof(bool), typeof(EmailEntryValidatorBehavior), true, BindingMode.TwoWay, null, (bindable, oldVal, newVal) =>
        {
            var behavior = (EmailEntryValidatorBehavior)bindable;
            behavior.UpdateValidation();
        });

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }


        void UpdateValidation()
        {
            // Before the behavior is attached there is no entry to colour yet.
            if (control == null)
                return;
            if (!IsValid)
            {
                control.PlaceholderColor = Color.Red;
            }
            else
            {
                control.PlaceholderColor = _placeHolderColor;
            }
        }
    }
}

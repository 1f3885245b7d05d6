/*
 * Accepts a BorderlessEntry's text as a mobile number only when it is not blank and is 10 to 13
 * characters long, storing the result of each edit in the bindable IsValid property. A change of
 * IsValid runs UpdateValidation, which colours the placeholder red when invalid and back to the
 * attach-time colour when valid. The re-check triggered by that colour change reaches the same
 * answer, so it ends there.
 */
using GarreTra.Mobile.CustomRenderers;
using Xamarin.Forms;

namespace GarreTra.Mobile.Helpers
{
    public class MobileEntryValidatorBehavior : Behavior<BorderlessEntry>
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

            _placeHolderColor = bindable.PlaceholderColor;
        }


        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // Length >9 and <14 means 10 to 13 characters: "1234567890" (10) passes, while
            // "123456789" (9) and any 14-character string fail. Every character, spaces included,
            // counts toward the length.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue) && e.NewTextValue.Length > 9 && e.NewTextValue.Length < 14)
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
            if (e.PropertyName == Entry.PlaceholderColorProperty.PropertyName)
            {
                if (control != null)
                {
                    // Applies the same rule as HandleTextChanged to the current text whenever the
                    // placeholder colour changes, so an IsValid value set from a binding is
                    // overwritten by the text check.
                    if (!string.IsNullOrWhiteSpace(control.Text) && control.Text.Length > 9 && control.Text.Length < 14)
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

        public static BindableProperty IsValidProperty =
        BindableProperty.Create("IsValid", typeof(bool), typeof(MobileEntryValidatorBehavior), true, BindingMode.TwoWay, null, (bindable, oldVal, newVal) =>
        {
            var behavior = (MobileEntryValidatorBehavior)bindable;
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

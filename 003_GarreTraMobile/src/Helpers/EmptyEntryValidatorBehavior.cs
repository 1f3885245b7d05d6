/*
 * Marks a BorderlessEntry invalid while its text is null, empty or only whitespace, storing the
 * result of every edit in the bindable IsValid property. Each change of IsValid runs
 * UpdateValidation, which turns the placeholder red when invalid and puts back the colour read at
 * attach time when valid. That colour change re-enters OnPropertyChanged and re-checks the same
 * text. IsValid then receives its current value, so the callback does not fire again.
 */
using GarreTra.Mobile.CustomRenderers;
using Xamarin.Forms;

namespace GarreTra.Mobile.Helpers
{
    public class EmptyEntryValidatorBehavior : Behavior<BorderlessEntry>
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
            // For example, "   " is invalid and " a" is valid, because only text that is entirely
            // whitespace fails.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                IsValid = false;
            }
            else
            {
                IsValid = true;
            }
        }

        protected override void OnDetachingFrom(BorderlessEntry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            bindable.PropertyChanged -= OnPropertyChanged;
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs on every PlaceholderColor change. This brings a validity state set from outside
            // back in line with the current text, including one that UpdateValidation itself
            // triggered.
            if (e.PropertyName == Entry.PlaceholderColorProperty.PropertyName)
            {
                if (control != null)
                {
                    if (string.IsNullOrWhiteSpace(control.Text))
                    {
                        IsValid = false;
                    }
                    else
                    {
                        IsValid = true;
                    }
                }
            }
        }

        /// <summary>
        /// The default of true keeps the placeholder in its normal colour until the first edit.
        /// </summary>
        public static BindableProperty IsValidProperty =
        BindableProperty.Create("IsValid", typeof(bool), typeof(EmptyEntryValidatorBehavior), true, BindingMode.TwoWay, null, (bindable, oldVal, newVal) =>
        {
            var behavior = (EmptyEntryValidatorBehavior)bindable;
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

// Stand-in for Prism (MVVM framework): the dialog service (injected by AddVideoViewModel, never called),
// DialogLayout's CloseOnBackgroundTapped attached property and the event aggregator (a field type only).
using Xamarin.Forms;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Prism's dialog service; the app injects it but calls no member.
    /// </summary>
    public interface IDialogService
    {
    }

    internal sealed class DialogService : IDialogService
    {
    }
}

namespace Prism.Services.Dialogs.Xaml
{
    /// <summary>
    /// Layout settings a page sets for dialogs it shows.
    /// </summary>
    public static class DialogLayout
    {
        public static readonly BindableProperty CloseOnBackgroundTappedProperty =
            BindableProperty.CreateAttached("CloseOnBackgroundTapped", typeof(bool), typeof(DialogLayout), false);

        public static bool GetCloseOnBackgroundTapped(BindableObject view) => (bool)view.GetValue(CloseOnBackgroundTappedProperty);

        public static void SetCloseOnBackgroundTapped(BindableObject view, bool value) => view.SetValue(CloseOnBackgroundTappedProperty, value);
    }
}

namespace Prism.Events
{
    /// <summary>
    /// Prism's event aggregator; the app only declares a field of this type.
    /// </summary>
    public interface IEventAggregator
    {
    }
}

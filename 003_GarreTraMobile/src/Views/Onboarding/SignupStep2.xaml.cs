/*
 * Watches the username entry and, once typing pauses for 750 ms, hands the trimmed, changed,
 * non-blank text to the view model's username check. The pipeline is built once in the constructor
 * but only runs while subscribed, between OnAppearing and OnDisappearing.
 */
using System;
using GarreTra.Mobile.ViewModels.Onboarding;
using Xamarin.Forms;
using System.Reactive;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using FFImageLoading;

namespace GarreTra.Mobile.Views.Onboarding
{
    public partial class SignupStep2 : ContentPage
    {
        IDisposable sub;
        IObservable<string> usernames;
        public SignupStep2()
        {
            InitializeComponent();

            // Adapts TextChanged into a stream of its event arguments, dropping the sender.
            var textChangedStream = Observable.FromEvent<EventHandler<TextChangedEventArgs>, TextChangedEventArgs>(
                eventhandler => (sender, e) => eventhandler(e), x => UserName.TextChanged += x, x => UserName.TextChanged -= x);

            // Trimming before DistinctUntilChanged means typing "bob " after "bob" triggers no
            // second check.
            usernames = textChangedStream
                .Throttle(TimeSpan.FromMilliseconds(750), RxApp.TaskpoolScheduler)
                .Select(x => x.NewTextValue.Trim())
                .DistinctUntilChanged()
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ObserveOn(RxApp.TaskpoolScheduler);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            sub = usernames.Subscribe(TextChanged);
        }

        void TextChanged(string obj)
        {
            // Any other binding context skips the check.
            if (BindingContext is SignupStep2ViewModel vm)
                vm.UsernameCheckCommand.ExecuteAsync(obj);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The check is subscribed again when the page reappears.
            sub.Dispose();
        }
    }
}

/*
 * Turns search bar typing into location searches: edits wait for a pause, are trimmed and
 * filtered, then run the binding context's search command. The pipeline is built once, subscribed
 * on appearing and disposed on disappearing.
 */
using System;
using System.Reactive.Linq;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models.Locations.Here.Response;
using GarreTra.Mobile.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchLocation : ContentPage
    {
        private IDisposable sub;
        /// <summary>
        /// Cold: each subscription attaches its own handler and starts with fresh throttle and
        /// repeat state.
        /// </summary>
        private IObservable<string> searches;

        public SearchLocation()
        {
            InitializeComponent();

            var textChangedStream = Observable
                .FromEvent<EventHandler<TextChangedEventArgs>, TextChangedEventArgs>(
                    eventhandler => (sender, e) => eventhandler(e),
                    x => SearchBar.TextChanged += x,
                    x => SearchBar.TextChanged -= x);

            // Emits only after 750 ms without an edit; "ab " then " ab" both trim to "ab", so the
            // second is dropped, and blank text never searches.
            searches = textChangedStream
                .Throttle(TimeSpan.FromMilliseconds(750), RxApp.TaskpoolScheduler)
                .Select(x => x.NewTextValue.Trim())
                .DistinctUntilChanged()
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ObserveOn(RxApp.TaskpoolScheduler);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            sub = searches.Subscribe(TextChanged);
        }

        private void TextChanged(string obj)
        {
            // Another binding context type leaves vm null and skips the search.
            var vm = BindingContext as SearchLocationViewModel;

            vm?.SearchCommand.ExecuteAsync(obj);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Disposing removes the TextChanged handler added by FromEvent, so hidden pages stop
            // searching until they appear again.
            sub.Dispose();
        }
    }
}

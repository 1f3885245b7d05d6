using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Tracing;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Models;
using Prism.Commands;
using Prism.Navigation;
using ReactiveUI;

namespace GarreTra.Mobile.ViewModels
{
    /// <summary>
    /// Searches places as the user types and writes the chosen place name and coordinates onto the
    /// video passed in by navigation.
    /// </summary>
    public class SearchLocationViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;


        /// <summary>
        /// This collection stores location names searched by the user dynamically. We are using this collection to display
        /// search results inside the list control
        /// </summary>
        private ObservableCollection<PlacesSearch.AutoCompletePrediction> searchLocationList;

        /// <summary>
        /// This property stores user selected item in the list
        /// </summary>
        private PlacesSearch.AutoCompletePrediction selectedItem;

        /// <summary>
        /// true if we do not find user typed location name in our collection
        /// </summary>
        private bool _ifSearchText;

        private bool _isActivity;

        private List<PlacesSearch.AutoCompletePrediction> locationsList;
        private VideoModel video;

        /// <summary>
        /// This collection stores location names searched by the user dynamically. We are using this collection to display
        /// search results inside the list control
        /// </summary>
        public ObservableCollection<PlacesSearch.AutoCompletePrediction> SearchLocationList
        {
            get { return searchLocationList; }
            set { SetProperty(ref searchLocationList, value); }
        }

        /// <summary>
        /// This property stores user selected item in the list
        /// </summary>
        public PlacesSearch.AutoCompletePrediction SelectedItem
        {
            get { return selectedItem; }
            set
            {
                SetProperty(ref selectedItem, value);
            }
        }

        /// <summary>
        /// true if we do not find user typed location name in our collection
        /// </summary>
        public bool IfSearchText
        {
            get { return _ifSearchText; }
            set
            {
               SetProperty(ref _ifSearchText, value);

            }
        }

        public bool IsActivity
        {
            get { return _isActivity; }
            set
            {
                SetProperty(ref _isActivity, value);
            }
        }

        /// <summary>
        /// This property store user typed text(event data as he types)
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }

        /// <summary>
        /// List of locations returned by Google api
        /// </summary>
        public List<PlacesSearch.AutoCompletePrediction> LocationsList
        {
            get { return locationsList; }
            set
            {
               SetProperty(ref locationsList, value);
             
            }
            
            
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Reads the parameter named "video". Select dereferences this field, so the page must
            // be opened with that parameter.
            parameters.TryGetValue(nameof(video), out video);
        }
        public SearchLocationViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            SearchCommand = new AsyncCommand<string>(ProcessSearch, onException: SearchFailed);
            places = new PlacesSearch.Places("YOUR_GOOGLE_PLACES_API_KEY", PlacesSearch.PlaceType.All, null, null);
        }

        private void SearchFailed(Exception obj)
        {
            IsBusy = false;
            Microsoft.AppCenter.Crashes.Crashes.TrackError(obj);
        }

        public DelegateCommand BackCommand
        {
            get => new DelegateCommand(async () =>
            {
                await _navigationService.GoBackAsync();
            });
        }

        public AsyncCommand<string> SearchCommand { get; }

        PlacesSearch.Places places;
        private string searchText;

        /// <summary>
        /// Blank input clears the results and hides the no-match flag without calling the search
        /// service.
        /// </summary>
        async Task ProcessSearch(string arg)
        {


            if (string.IsNullOrWhiteSpace(arg))
            {
                SearchLocationList?.Clear();
                IfSearchText = false;
                return;
            }
            IsBusy = true;
            // The query is taken from the bound SearchText, not from the command argument. The
            // argument is only used to test for blank input.
            var result = await places.GetPlaces(searchText);

            IsBusy = false;
            if (result?.AutoCompletePlaces != null && result.AutoCompletePlaces.Count > 0)
            {

                LocationsList = result.AutoCompletePlaces;
                // A new collection is assigned rather than refilling the old one.
                SearchLocationList = new ObservableCollection<PlacesSearch.AutoCompletePrediction>(LocationsList);
                RaisePropertyChanged(nameof(SearchLocationList));
                IfSearchText = false;
           
            }
            else
            {
                // An empty or null result raises the no-match flag and keeps the previous list on
                // screen.
                IfSearchText = true;
            }

        }

        /// <summary>
        /// Sets the place name first, then fetches details for the coordinates. If the details are
        /// null, the name is still kept and the coordinates are left unchanged.
        /// </summary>
        public DelegateCommand Select
        {
            get => new DelegateCommand(async () =>
            {

                video.Place = SelectedItem.Description.ToString();
                IsBusy = true;
                try
                {
                    var place = await PlacesSearch.Places.GetPlace(SelectedItem.Place_ID, "YOUR_GOOGLE_PLACES_API_KEY");
                    IsBusy = false;
                    if (place != null)
                    {
                        video.Latitude = place.Latitude;
                        video.Longitude = place.Longitude;
                    }
                }
                catch (Exception e)
                {
                    // A failed lookup keeps the name and leaves the coordinates unchanged.
                    SearchFailed(e);
                }

                await _navigationService.GoBackAsync();

            });
        }
    }
}

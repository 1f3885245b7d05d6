// Stand-in for PlacesSearch (Google Places, a server): autocomplete and place lookup over the places data
// file shipped in this assembly (places.json), matched case- and accent-insensitively; no network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PlacesSearch
{
    /// <summary>
    /// Which kinds of place to find; the app asks for all of them.
    /// </summary>
    public enum PlaceType
    {
        All
    }

    public class AutoCompletePrediction
    {
        public string Description { get; set; }

        public string Place_ID { get; set; }
    }

    public class AutoCompleteResult
    {
        public List<AutoCompletePrediction> AutoCompletePlaces { get; set; }
    }

    public class Place
    {
        [JsonProperty("id")]
        public string Place_ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string FormattedAddress { get; set; }

        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lng")]
        public double Longitude { get; set; }
    }

    /// <summary>
    /// Autocomplete over the shipped places: at most five predictions whose name or address holds the
    /// input, names starting with it first.
    /// </summary>
    public class Places
    {
        const int MaxPredictions = 5;

        static readonly Lazy<List<Place>> _all = new Lazy<List<Place>>(Load);

        /// <param name="apiKey">Not needed: the places are local.</param>
        /// <param name="type">Always All: every place may match.</param>
        /// <param name="bias">Always null: no point to rank by nearness.</param>
        /// <param name="components">Always null: no country filter.</param>
        public Places(string apiKey, PlaceType type, (double Latitude, double Longitude)? bias, string components)
        {
        }

        public Task<AutoCompleteResult> GetPlaces(string input)
        {
            var query = Fold(input ?? string.Empty).Trim();
            var predictions = query.Length == 0
                ? new List<AutoCompletePrediction>()
                : _all.Value
                    .Where(p => Fold(p.Name).Contains(query) || Fold(p.FormattedAddress).Contains(query))
                    .OrderBy(p => Fold(p.Name).StartsWith(query) ? 0 : 1)
                    .Take(MaxPredictions)
                    .Select(p => new AutoCompletePrediction { Description = p.FormattedAddress, Place_ID = p.Place_ID })
                    .ToList();
            return Task.FromResult(new AutoCompleteResult { AutoCompletePlaces = predictions });
        }

        /// <summary>
        /// The place with this id, or null when there is none.
        /// </summary>
        public static Task<Place> GetPlace(string placeId, string apiKey)
        {
            return Task.FromResult(_all.Value.FirstOrDefault(p => p.Place_ID == placeId));
        }

        static string Fold(string text)
        {
            var builder = new StringBuilder();
            foreach (var c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(char.ToLowerInvariant(c));
                }
            }
            return builder.ToString();
        }

        static List<Place> Load()
        {
            using (var stream = typeof(Places).Assembly.GetManifestResourceStream("PlacesSearch.places.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<List<Place>>(reader.ReadToEnd());
            }
        }
    }
}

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
    public enum PlaceType
    {
        All,
        Cities,
        Establishment
    }

    public class AutoCompletePrediction
    {
        public string Description { get; set; }

        public string Place_ID { get; set; }

        public override string ToString() => Description;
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

        [JsonProperty("country")]
        internal string Country { get; set; }

        [JsonProperty("type")]
        internal string Type { get; set; }
    }

    /// <summary>
    /// Autocomplete over the shipped places: at most five predictions, names starting with the input
    /// first, then nearest to the bias point.
    /// </summary>
    public class Places
    {
        const int MaxPredictions = 5;

        static readonly Lazy<List<Place>> _all = new Lazy<List<Place>>(Load);

        readonly PlaceType _type;
        readonly (double Latitude, double Longitude)? _bias;
        readonly string[] _countries;

        /// <param name="apiKey">Not needed: the places are local.</param>
        /// <param name="components">Country filter such as "country:fr|country:es", or null.</param>
        public Places(string apiKey, PlaceType type, (double Latitude, double Longitude)? bias, string components)
        {
            _type = type;
            _bias = bias;
            _countries = (components ?? string.Empty).Split('|')
                .Select(c => c.Trim())
                .Where(c => c.StartsWith("country:", StringComparison.OrdinalIgnoreCase))
                .Select(c => c.Substring("country:".Length).ToLowerInvariant())
                .ToArray();
        }

        public Task<AutoCompleteResult> GetPlaces(string input)
        {
            var query = Fold(input ?? string.Empty).Trim();
            var predictions = query.Length == 0
                ? new List<AutoCompletePrediction>()
                : _all.Value
                    .Where(p => Fits(p) && (Fold(p.Name).Contains(query) || Fold(p.FormattedAddress).Contains(query)))
                    .OrderBy(p => Fold(p.Name).StartsWith(query) ? 0 : 1)
                    .ThenBy(p => _bias == null ? 0 : Math.Pow(p.Latitude - _bias.Value.Latitude, 2) + Math.Pow(p.Longitude - _bias.Value.Longitude, 2))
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

        bool Fits(Place place)
        {
            var typeFits = _type == PlaceType.All
                || (_type == PlaceType.Cities && place.Type == "city")
                || (_type == PlaceType.Establishment && place.Type == "establishment");
            return typeFits && (_countries.Length == 0 || _countries.Contains(place.Country));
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

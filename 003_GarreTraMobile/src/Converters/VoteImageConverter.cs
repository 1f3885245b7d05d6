using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarreTra.Mobile.Converters
{
    /// <summary>
    /// Whether the user voted to the heart shown: red when voted, grey otherwise.
    /// </summary>
    public class VoteImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value is bool voted && voted ? "heart_red" : "heart_grey";
            return ImageSource.FromUri(new Uri($"resource://GarreTra.Mobile.Resources.Svg.{name}.svg?assembly=GarreTra.Mobile"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

/*
 * Formats a video's date for a label, giving empty text for anything that is not a date and for
 * default(DateTime).
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarreTra.Mobile.Converters
{
    /// <summary>
    /// The date a video was added, in local time, e.g. "05 Apr 2020".
    /// </summary>
    public class VideoDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime date) || date == default(DateTime))
                return string.Empty;
            // ToLocalTime treats a date whose Kind is Unspecified as UTC, and MMM uses the
            // binding's culture, so month names follow it.
            return date.ToLocalTime().ToString("dd MMM yyyy", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

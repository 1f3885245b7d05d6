/*
 * Shortens vote counts to labels with at most one decimal digit.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarreTra.Mobile.Converters
{
    /// <summary>
    /// A vote count to its label: 999 stays "999", 1500 gives "1.5K", 2000000 gives "2M".
    /// </summary>
    public class VoteCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt64 accepts numbers and numeric text; null becomes 0, and text that is
            // not a number throws.
            var votes = System.Convert.ToInt64(value ?? 0L);
            if (votes >= 1000000)
                return (votes / 1000000d).ToString("0.#", culture) + "M";
            // Rounding happens after the division, so 999999 gives 999.999, which "0.#" shows as
            // "1000K" rather than "1M".
            if (votes >= 1000)
                return (votes / 1000d).ToString("0.#", culture) + "K";
            return votes.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace GarreTra.Mobile.Converters
{
    /// <summary>
    /// Visible (true) unless the bound value is null, blank text or an empty collection.
    /// </summary>
    public class EmptyObjectVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
                return !string.IsNullOrWhiteSpace(text);
            if (value is IEnumerable items)
                return items.GetEnumerator().MoveNext();
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

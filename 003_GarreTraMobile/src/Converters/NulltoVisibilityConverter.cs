using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarreTra.Mobile.Converters
{
    /// <summary>
    /// Visible (true) only when the bound object exists.
    /// </summary>
    public class NulltoVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

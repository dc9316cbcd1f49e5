/*
 * Formats values for one-way display. A double becomes a two-decimal invariant-culture string, so
 * 0.5 gives "0.50". Any other value uses its own ToString, and null stays null.
 */
using System;
using Avalonia.Data.Converters;

namespace DreadHunger.ViewModels
{
    public class DoubleToFormattedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Format double to 2 decimal places with invariant culture
            if (value is double doubleValue)
            {
                return doubleValue.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            }
            // Non-double input, for example an int, falls through here unformatted.
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Not needed for read-only binding
            throw new NotImplementedException();
        }
    }
}

/*
 * A value converter that gives true for any non-null value and false for null; converting back
 * throws.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Maui.Converters;

public class IsNotNull : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

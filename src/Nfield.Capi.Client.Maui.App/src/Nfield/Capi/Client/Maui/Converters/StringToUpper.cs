/*
 * A value converter that shows a string in upper case using invariant casing and converts it back
 * to invariant lower case.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Maui.Converters;

internal class StringToUpper : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A null value also fails this check and throws.
        if (!(value is string))
        {
            throw new System.InvalidOperationException("The source must be a string");
        }

        return ((string) value).ToUpperInvariant();
    }

    /// <summary>
    /// ConvertBack does not restore the original casing; "Abc" is shown as "ABC" and returned as
    /// "abc".
    /// </summary>
    [SuppressMessage("Globalization", "CA1308:Normalize strings to uppercase", Justification = "It's an UI string that we want in lower case.")]
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return ((string) value).ToLowerInvariant();
    }
}

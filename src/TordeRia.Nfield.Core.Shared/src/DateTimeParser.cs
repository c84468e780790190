/*
 * Turns ISO 8601 text into a DateTime, parsing with the invariant culture so the machine's locale
 * has no effect.
 */
#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

#endregion

namespace TordeRia.Nfield
{
  public static class DateTimeParser
  {
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Iso")]
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "iso")]
    public static DateTime FromIso8601(string isoDate)
    {
      // With RoundtripKind, a trailing Z gives Kind Utc, an offset gives Local, and neither gives
      // Unspecified; null input throws, and malformed input throws FormatException.
      return DateTime.Parse(isoDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }
  }
}

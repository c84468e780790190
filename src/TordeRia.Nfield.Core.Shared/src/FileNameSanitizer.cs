/*
 * Strips characters the platform forbids in file names, and falls back to a supplied name when
 * nothing usable remains.
 */
#region Using Directives

using System.Globalization;
using System.IO;

using System.Linq;

#endregion

namespace TordeRia.Nfield
{
  public static class FileNameSanitizer
  {
    public static string Sanitize(string originalName,
                                  string defaultNameIfEmpty)
    {
      // Removes each character from Path.GetInvalidFileNameChars in turn; for example, on Windows
      // "re:po?rt.txt" becomes "report.txt". The set of characters differs by operating system.
      var sanitizedFileName = (
        originalName == null
        ? null
        : (
            Path.GetInvalidFileNameChars().Aggregate(originalName,
                                                     (
                                                       current,
                                                       c) => current.Replace(c.ToString(CultureInfo.InvariantCulture),
                                                                             string.Empty)))); 
      // Null input, empty input, or input made only of invalid characters, such as "?*" on
      // Windows, yields defaultNameIfEmpty.
      return !string.IsNullOrEmpty(sanitizedFileName)
               ? sanitizedFileName
               : defaultNameIfEmpty;
    }
  }
}

/*
 * Parses a space-separated sort argument string and exposes its first token as a language code. It
 * falls back to "en-US" when there are no tokens or the first is not a culture name known to
 * CultureInfo.
 */
using System;
using System.Globalization;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal sealed class SortArguments
    {
        private const string _defaultLanguageCode = "en-US";

        public SortArguments(string sortArguments)
        {
            // Null becomes an empty string, and RemoveEmptyEntries drops repeated spaces. So "
            // nl-NL desc" gives ["nl-NL", "desc"] and never yields an empty token.
            _sortArguments = (sortArguments ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string LanguageCode
        {
            get
            {
                // Checked again on every read. "nl-NL desc" returns "nl-NL", while a null, empty
                // or unrecognised first token returns "en-US".
                if(_sortArguments.Length > 0 && IsLanguageCodeValid(_sortArguments[0]))
                {
                    return _sortArguments[0];
                }

                return _defaultLanguageCode;
            }
        }

        private static bool IsLanguageCodeValid(string languageCode)
        {
            try
            {
                CultureInfo.GetCultureInfo(languageCode);
                return true;
            }
            catch (CultureNotFoundException)
            {
                return false;
            }
        }

        private readonly string[] _sortArguments;
    }
}

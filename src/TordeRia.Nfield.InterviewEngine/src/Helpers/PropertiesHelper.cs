using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TordeRia.Nfield.InterviewEngine.Helpers
{
    /// <summary>
    /// Splits a properties text written as key:"value" pairs separated by commas (quotes optional
    /// for values without commas), as properties blocks hold it. Keys ignore case.
    /// </summary>
    internal static class PropertiesHelper
    {
        private static readonly Regex PropertyPair = new Regex("\\s*([^:,]+?)\\s*:\\s*(\"(?<v>[^\"]*)\"|(?<v>[^,]*?))\\s*(,|$)", RegexOptions.Compiled);

        public static Dictionary<string, string> SplitProperties(string properties)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(properties))
                return result;

            foreach (Match match in PropertyPair.Matches(properties))
            {
                var key = match.Groups[1].Value.Trim();
                if (key.Length > 0)
                    result[key] = match.Groups["v"].Value;
            }
            return result;
        }
    }
}

/*
 * Helpers that format text for log messages. They cut long file paths down to the segment starting
 * at the last "files", and flatten sign-in details into one readable string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Nfield.Capi.Client.Core.Utilities
{
    public static class LogHelper
    {
        private const string ShortenPathFrom = "files";

        public static bool CanPathBeShortened(string path)
        {
            // The marker must sit past index 1. For example, "/data/files/a.txt" has it at index 6
            // and qualifies, while "files/a.txt" has it at 0 and does not.
            return path != null && path.LastIndexOf(ShortenPathFrom, System.StringComparison.OrdinalIgnoreCase) > 1;
        }

        public static string ShortenPath(string path)
        {
            if (path == null) return string.Empty;
            // Expects the marker to be present, as CanPathBeShortened checks. For example,
            // "/data/files/a.txt" gives ".../files/a.txt".
            return ".../" + path.Substring(path.LastIndexOf(ShortenPathFrom, System.StringComparison.OrdinalIgnoreCase));
        }

        public static string GetSigninProperties(string domainId, string interviewerId, string userName, string domainName)
        {
            var properties = new Dictionary<string, string>()
            {
                {"DomainId", domainId},
                {"InterviewerId", interviewerId},
                {"UserName", userName},
                {"DomainName", domainName}
            };
            // Each pair becomes "Key: Value", joined by ", ". A null value yields "Key: " with
            // nothing after it.
            return string.Join(", ", properties.Select(q => q.Key + ": " + q.Value));
        }
    }
}

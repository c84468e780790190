// Stands in for Nancy's HttpUtility: decoding of URL and form values.
using System;

namespace Nancy.Helpers
{
    public static class HttpUtility
    {
        /// <summary>
        /// A '+' is a space in form data; %XX sequences are decoded as UTF-8.
        /// </summary>
        public static string UrlDecode(string value)
        {
            return value == null ? null : Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}

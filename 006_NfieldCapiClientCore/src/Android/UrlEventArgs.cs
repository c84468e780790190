/*
 * Event arguments that carry a URL as a plain, settable string.
 */
namespace Nfield.Capi.Client.Core.Android
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    public class UrlEventArgs : EventArgs
    {
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
        public string Url { get; set; }
    }
}

/*
 * Creates a web client for a base address, user agent and client version; refreshCookieStore
 * defaults to true.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.Communication
{
    public interface IWebClientFactory
    {
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        IWebClient Create( string baseAddress, string userAgent, string capiClientVersion, bool refreshCookieStore = true );
    }
}

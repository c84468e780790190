namespace Nfield.Capi.Client.Core.Communication
{
    using Nfield.Capi.Client.Core.DataAccess;

    using System.Net.Http;

    /// <summary>
    /// Creates web clients bound to a base address and a shared HttpClient.
    /// </summary>
    public interface IWebClientFactory
    {
        /// <summary>
        /// Creates an <see cref="IWebClient"/> using <paramref name="baseAddress"/>
        /// </summary>
        /// <param name="baseAddress">
        /// A <see cref="string"/> value, base address of client
        /// </param>
        /// <returns>
        /// A <see cref="IWebClient"/> use for actual client
        /// </returns>
        IWebClient Create(string baseAddress, HttpClient httpClient);

        /// <summary>
        /// refreshCookieStore decides whether the client starts from a refreshed cookie store.
        /// </summary>
        IWebClient Create(string baseAddress, HttpClient httpClient, bool refreshCookieStore);
    }
}

namespace Nfield.Capi.Client.Core.Communication
{
    using System.Net;
    using System.Net.Http;

    /// <summary>
    /// Provide <see cref="HttpClientHandler"/>
    /// </summary>
    public interface IClientHandler
    {
        /// <summary>
        /// Create <see cref="HttpClientHandler"/>
        /// </summary>
        /// <param name="useCookies">
        /// A <see cref="bool"/> value, true if we use cookie, false if not
        /// </param>
        /// <param name="allowAutoRedirect">
        /// A <see cref="bool"/> value, true if auto redirection if allowed
        /// </param>
        /// <param name="cookieContainer">
        /// A <see cref="CookieContainer"/> that used for cookie
        /// </param>
        /// <returns>
        /// A <see cref="HttpClientHandler"/>
        /// </returns>
        HttpClientHandler CreateHttpClientHandler(bool useCookies, bool allowAutoRedirect, CookieContainer cookieContainer);
    }
}

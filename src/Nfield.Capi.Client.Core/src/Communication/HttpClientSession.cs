namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Net;
    using System.Net.Http;

    using TordeRia;

    /// <summary>
    /// The two HttpClients of a session: one for the survey server's API, whose cookies carry the
    /// signed-in session, and one for the app's own web server on 127.0.0.1.
    /// </summary>
    public class HttpClientSession : IHttpClientSession
    {
        public HttpClientSession(Uri apiUri, IClientHandler clientHandler)
        {
            Ensure.ArgumentNotNull(clientHandler, nameof(clientHandler));

            HttpClientForApi = new HttpClient(clientHandler.CreateHttpClientHandler(true, true, new CookieContainer()));
            // Relative request paths resolve below the API address only when it ends with a slash.
            if (apiUri != null)
            {
                HttpClientForApi.BaseAddress = apiUri.AbsoluteUri.EndsWith("/", StringComparison.Ordinal) ? apiUri : new Uri(apiUri.AbsoluteUri + "/");
            }

            HttpClientForInternalSever = new HttpClient(clientHandler.CreateHttpClientHandler(true, true, new CookieContainer()));
        }

        public HttpClient HttpClientForApi { get; private set; }

        public HttpClient HttpClientForInternalSever { get; private set; }
    }
}

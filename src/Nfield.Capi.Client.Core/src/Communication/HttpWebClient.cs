namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Utilities;

    /// <summary>
    /// The web client WebClientFactory hands out: requests go over the given HttpClient, with
    /// addresses taken relative to baseUri. The connect timeout bounds each request.
    /// </summary>
    [Binding(typeof(IWebClient))]
    public class HttpWebClient : DisposableObject, IWebClient
    {
        private readonly Uri _baseUri;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// With the infinite default, a request is ended only by the HttpClient's own timeout.
        /// </summary>
        private TimeSpan _timeout = Timeout.InfiniteTimeSpan;

        public HttpWebClient(string baseUri, HttpClient httpClient, bool refreshCookieStore)
        {
            Ensure.ArgumentNotNull(httpClient, "httpClient");
            // Cookies belong to the HttpClient's handler, which the session shares.
            Unused.Parameter(refreshCookieStore);

            // With no base, relative addresses go to the HttpClient unchanged and resolve against
            // its BaseAddress.
            _baseUri = string.IsNullOrEmpty(baseUri) ? null : new Uri(baseUri);
            _httpClient = httpClient;
        }

        /// <summary>
        /// The timeout is in milliseconds.
        /// </summary>
        public void SetConnectTimeout(int timeout)
        {
            _timeout = timeout > 0 ? TimeSpan.FromMilliseconds(timeout) : Timeout.InfiniteTimeSpan;
        }

        public async Task<Stream> OpenReadAsync(string address, bool showProgress)
        {
            Unused.Parameter(showProgress);
            // The timeout source is disposed once the headers arrive, so reading the body is not
            // bounded by it. The caller owns the returned stream.
            using (var cancellation = CreateCancellation())
            {
                var response = await _httpClient.GetAsync(ToUri(address), HttpCompletionOption.ResponseHeadersRead, cancellation.Token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
        }

        public Stream UploadValues(string address, NameValueCollection data)
        {
            Ensure.ArgumentNotNull(data, "data");
            var values = new List<KeyValuePair<string, string>>();
            // A key with several values is sent once, with its values joined by commas.
            foreach (string key in data)
            {
                values.Add(new KeyValuePair<string, string>(key, data[key]));
            }

            var response = Send(address, new FormUrlEncodedContent(values));
            return new MemoryStream(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
        }

        public string UploadString(string address, string data, bool showProgress)
        {
            Unused.Parameter(showProgress);
            // A null body is sent as an empty string, always labelled as UTF-8 JSON.
            var response = Send(address, new StringContent(data ?? string.Empty, Encoding.UTF8, "application/json"));
            return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        public void UploadFileWithRetries(string address, string filePath, int maxRetryCount)
        {
            Ensure.ArgumentNotNullOrEmptyString(filePath, "filePath");
            WithRetries(maxRetryCount, () =>
            {
                using (var file = File.OpenRead(filePath))
                {
                    SendFile(address, Path.GetFileName(filePath), file);
                }
            });
        }

        public void UploadStreamWithRetries(string address, string fileName, Stream content, int maxRetryCount)
        {
            Ensure.ArgumentNotNull(content, "content");
            WithRetries(maxRetryCount, () =>
            {
                if (content.CanSeek)
                {
                    content.Position = 0;
                }

                SendFile(address, fileName, content);
            });
        }

        /// <summary>
        /// At least one attempt; the last failure is thrown when every attempt failed.
        /// </summary>
        private static void WithRetries(int maxRetryCount, Action upload)
        {
            // With maxRetryCount 3 there are at most 3 attempts, and 0 or 1 gives a single
            // attempt. Only HttpRequestException and TaskCanceledException are retried, with no
            // pause between attempts; any other exception is thrown at once.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    upload();
                    return;
                }
                catch (HttpRequestException) when (attempt < maxRetryCount)
                {
                }
                catch (TaskCanceledException) when (attempt < maxRetryCount)
                {
                }
            }
        }

        private void SendFile(string address, string fileName, Stream content)
        {
            using (var form = new MultipartFormDataContent())
            {
                form.Add(new StreamContent(content), "file", fileName);
                // The response body is ignored; the response is disposed as soon as the status has
                // been checked.
                Send(address, form).Dispose();
            }
        }

        private HttpResponseMessage Send(string address, HttpContent content)
        {
            using (var cancellation = CreateCancellation())
            {
                var response = _httpClient.PostAsync(ToUri(address), content, cancellation.Token).GetAwaiter().GetResult();
                // A failing status throws HttpRequestException, and a timeout cancels with
                // TaskCanceledException; WithRetries retries both.
                response.EnsureSuccessStatusCode();
                return response;
            }
        }

        private CancellationTokenSource CreateCancellation()
        {
            var cancellation = new CancellationTokenSource();
            // CancelAfter with an infinite TimeSpan never cancels.
            cancellation.CancelAfter(_timeout);
            return cancellation;
        }

        private Uri ToUri(string address)
        {
            var uri = new Uri(address, UriKind.RelativeOrAbsolute);
            // Absolute addresses bypass the base address.
            return uri.IsAbsoluteUri || _baseUri == null ? uri : new Uri(_baseUri, address);
        }
    }
}

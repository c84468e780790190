namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Newtonsoft.Json.Linq;

    using TordeRia;
    using TordeRia.DependencyInjection;

    using Serilog;

    /// <summary>
    /// HTTP client over the session's HttpClient (the older core's WebClientObject, ported from
    /// Java's URL connections): paths are relative to the base address, a reply of 400 or more
    /// throws, file uploads are multipart form data under the field name "file" and are retried.
    /// </summary>
    [Binding(typeof(IWebClient))]
    public sealed class WebClientObject : DisposableObject, IWebClient
    {
        private readonly ILogger _log;
        private readonly Uri _baseUri;
        private readonly HttpClient _httpClient;
        private readonly IRetryUtility _retryUtility;
        private int _connectionTimeout;

        public WebClientObject(string baseAddress, HttpClient httpClient, ILogger log, IRetryUtility retryUtility)
        {
            Ensure.ArgumentNotNull(httpClient, "httpClient");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(retryUtility, "retryUtility");

            _log = log.ForContext(GetType());
            _baseUri = string.IsNullOrEmpty(baseAddress) ? httpClient.BaseAddress : new Uri(baseAddress.EndsWith("/", StringComparison.Ordinal) ? baseAddress : baseAddress + "/");
            _httpClient = httpClient;
            _retryUtility = retryUtility;
        }

        public void SetConnectTimeout(int timeout)
        {
            _connectionTimeout = timeout;
        }

        public async Task<Stream> OpenReadAsync(string address, bool showProgress)
        {
            var result = new MemoryStream();
            using (var response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, ToUri(address))).ConfigureAwait(false))
            {
                await response.Content.CopyToAsync(result).ConfigureAwait(false);
            }

            result.Position = 0;
            return result;
        }

        public Stream UploadValues(string address, NameValueCollection data)
        {
            Ensure.ArgumentNotNull(data, "data");

            // The form fields are sent as a flat JSON object, not as form-encoded data.
            var jObject = new JObject();
            foreach (string key in data.AllKeys)
            {
                jObject.Add(key, data[key]);
            }

            return new MemoryStream(Encoding.UTF8.GetBytes(UploadString(address, jObject.ToString(), false)));
        }

        public string UploadString(string address, string data, bool showProgress)
        {
            Ensure.ArgumentNotNull(data, "data");

            var request = new HttpRequestMessage(HttpMethod.Post, ToUri(address)) { Content = new StringContent(data, Encoding.UTF8, "application/json") };
            using (var response = SendAsync(request).GetAwaiter().GetResult())
            {
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        public void UploadFileWithRetries(string address, string filePath, int maxRetryCount)
        {
            using (var content = File.OpenRead(filePath))
            {
                UploadStreamWithRetries(address, Path.GetFileName(filePath), content, maxRetryCount);
            }
        }

        public void UploadStreamWithRetries(string address, string fileName, Stream content, int maxRetryCount)
        {
            var result = _retryUtility.Retry(() => UploadFileAsStream(address, fileName, content), maxRetryCount);
            if (result.Status == RetryStatus.RetryCountReached)
            {
                throw new CapiSyncFailedException("Could not upload file: " + fileName, result.LastException);
            }
        }

        private void UploadFileAsStream(string address, string fileName, Stream content)
        {
            var form = new MultipartFormDataContent();
            var part = new StreamContent(content);
            part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            form.Add(part, "file", fileName);
            using (SendAsync(new HttpRequestMessage(HttpMethod.Post, ToUri(address)) { Content = form }).GetAwaiter().GetResult())
            {
            }
        }

        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            using (var timeout = _connectionTimeout > 0 ? new CancellationTokenSource(_connectionTimeout) : new CancellationTokenSource())
            {
                var response = await _httpClient.SendAsync(request, timeout.Token).ConfigureAwait(false);
                if ((int)response.StatusCode >= 400)
                {
                    var message = "Http Response Code: " + (int)response.StatusCode + " and message: " + response.ReasonPhrase;
                    _log.Error(message);
                    response.Dispose();
                    throw new HttpRequestException(message);
                }

                return response;
            }
        }

        private Uri ToUri(string address)
        {
            return _baseUri == null ? new Uri(address) : new Uri(_baseUri, address);
        }
    }
}

namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using Nfield.Capi.Client.Core.FormsInterfaces;
    using Nfield.Capi.Client.Core.Logging;

    using TordeRia;
    using TordeRia.Json;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    /// <summary>
    /// The signed-in server session: signs in through the sign-in client and sends the rest over
    /// web clients on the session's API HttpClient, so every call shares its cookies.
    /// </summary>
    public class ClientSession : DisposableObject, IClientSession
    {
        /// <summary>
        /// Passed to the web client as the attempt limit for file and stream uploads.
        /// </summary>
        private const int MaxRetryCount = 3;

        private readonly ISettingsManager _settingsManager;
        private readonly IJsonConverter _jsonConverter;
        private readonly IWebClientFactory _webClientFactory;
        private readonly ISignInClient _signInClient;
        private readonly IProgressBar _progressBar;
        private readonly IHttpClientSession _httpClientSession;
        private readonly IAppCenterEventTraker _appCenterEventTraker;

        /// <summary>
        /// 0 means no timeout was set, and the web clients keep their own.
        /// </summary>
        private int _connectionTimeout;

        /// <summary>
        /// 1 after Cancel; cleared again by the next request, which then throws.
        /// </summary>
        private int _sessionCancelled;

        public ClientSession(ISettingsManager settingsManager, IJsonConverter jsonConverter, IWebClientFactory webClientFactory, ISignInClient signInClient, IProgressBar progressBar, IHttpClientSession httpClientSession, IAppCenterEventTraker appCenterEventTraker)
        {
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));
            Ensure.ArgumentNotNull(webClientFactory, nameof(webClientFactory));
            Ensure.ArgumentNotNull(signInClient, nameof(signInClient));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));
            Ensure.ArgumentNotNull(httpClientSession, nameof(httpClientSession));
            Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));

            _settingsManager = settingsManager;
            _jsonConverter = jsonConverter;
            _webClientFactory = webClientFactory;
            _signInClient = signInClient;
            _progressBar = progressBar;
            _httpClientSession = httpClientSession;
            _appCenterEventTraker = appCenterEventTraker;
        }

        public event EventHandler SessionClosed;

        public event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;

        public Task<SignInResult> SignInAsync(string domainName, string userName, string password, string versionNumber)
        {
            // No domain id is sent; only the domain name identifies the domain.
            return SignInAsync(domainName, userName, password, versionNumber, null);
        }

        public Task<SignInResult> SignInAsync(string domainName, string userName, string password, string versionNumber, string domainId)
        {
            // A pending Cancel fails the sign-in before it is sent. Once posted, it uses
            // CancellationToken.None and cannot be cancelled.
            EnsureSessionNotCancelled();

            return _signInClient.PostAsync(
                new SignInModel
                {
                    DomainName = domainName,
                    DomainId = domainId,
                    Username = userName,
                    Password = password,
                    ClientVersion = versionNumber
                },
                CancellationToken.None);
        }

        /// <summary>
        /// Applies only to web clients created after this call; zero or a negative value leaves
        /// their timeout unchanged.
        /// </summary>
        public void SetConnectionTimeout(int timeout)
        {
            _connectionTimeout = timeout;
        }

        public T PostAsJson<T>(string path, object value, bool showProgress)
        {
            EnsureSessionNotCancelled();

            // A new web client per call, disposed afterwards; cookies survive because they live on
            // the shared API HttpClient.
            using (var webClient = CreateWebClient())
            {
                var result = webClient.UploadString(path, _jsonConverter.SerializeObject(value), showProgress);
                return _jsonConverter.DeserializeObject<T>(result);
            }
        }

        public T PostValues<T>(string path, NameValueCollection data)
        {
            EnsureSessionNotCancelled();

            // Disposing the reader also disposes the response stream.
            using (var webClient = CreateWebClient())
            using (var reader = new StreamReader(webClient.UploadValues(path, data)))
            {
                return _jsonConverter.DeserializeObject<T>(reader.ReadToEnd());
            }
        }

        public void UploadStream(string address, string fileName, Stream content)
        {
            EnsureSessionNotCancelled();

            using (var webClient = CreateWebClient())
            {
                webClient.UploadStreamWithRetries(address, fileName, content, MaxRetryCount);
            }

            // Raised only after the upload returned; a failed upload throws first, so no progress
            // is reported. A stream that cannot seek reports 0.
            OnUploadFileProgress(content.CanSeek ? content.Length : 0);
        }

        public void UploadFile(string address, string filePath)
        {
            EnsureSessionNotCancelled();

            using (var webClient = CreateWebClient())
            {
                webClient.UploadFileWithRetries(address, filePath, MaxRetryCount);
            }

            // The length is read after the upload, so the file must still exist at that point.
            OnUploadFileProgress(new FileInfo(filePath).Length);
        }

        public string UploadString(string address, string data)
        {
            EnsureSessionNotCancelled();

            using (var webClient = CreateWebClient())
            {
                return webClient.UploadString(address, data, false);
            }
        }

        /// <summary>
        /// Thread-safe flag set; a transfer already running is not interrupted, only the next call
        /// fails.
        /// </summary>
        public void Cancel()
        {
            Interlocked.Exchange(ref _sessionCancelled, 1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // SessionClosed is raised only on an explicit Dispose, never from a finalizer.
                SessionClosed?.Invoke(this, EventArgs.Empty);
            }

            base.Dispose(disposing);
        }

        private IWebClient CreateWebClient()
        {
            // A missing API address gives the web client no base, so relative paths are not
            // resolved against it.
            var webClient = _webClientFactory.Create(_settingsManager.GetApiUri()?.ToString(), _httpClientSession.HttpClientForApi);
            if (_connectionTimeout > 0)
            {
                webClient.SetConnectTimeout(_connectionTimeout);
            }

            return webClient;
        }

        private void OnUploadFileProgress(long bytesUploaded)
        {
            UploadFileProgress?.Invoke(this, new UploadFileProgressEventArgs { BytesUploaded = bytesUploaded });
        }

        private void EnsureSessionNotCancelled()
        {
            // Read-and-reset in one step, so a cancellation fails exactly one request.
            if (Interlocked.CompareExchange(ref _sessionCancelled, 0, 1) == 1)
            {
                throw new OperationCanceledException("The client session was cancelled");
            }
        }
    }
}

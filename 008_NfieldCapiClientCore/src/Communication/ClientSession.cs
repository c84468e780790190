/*
 * Wraps one web client bound to the configured synchronization URI and offers JSON posts, form
 * posts, downloads and uploads with retries through it. Every request first checks a cancellation
 * flag that Cancel can set from another thread. Progress events from the web client are raised
 * again with this session as sender. Disposing detaches those handlers, disposes the web client
 * and raises SessionClosed, which ClientSessionProvider uses to forget the session.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using Serilog;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Communication
{
    [Binding(typeof(IClientSession))]
    public class ClientSession : TordeRia.DisposableObject, IClientSession
    {
        private readonly IJsonConverter _jsonConverter;
        private readonly IWebClient _webClient;
        /// <summary>
        /// 1 after Cancel and 0 otherwise; read and written only through Interlocked, as Cancel may
        /// run on another thread than the request.
        /// </summary>
        private int _sessionCancelled;

        public ClientSession(IApplicationSettings applicationSettings, IJsonConverter jsonConverter, IWebClientFactory webClientFactory)
        {
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(webClientFactory, "webClientFactory");

            _jsonConverter = jsonConverter;
            // One web client per session, created with the synchronization URI, user agent and
            // version name, and used by every request below.
            _webClient = webClientFactory.Create(applicationSettings.SynchronizationUri.ToString(), applicationSettings.DefaultUserAgent, applicationSettings.VersionName);
            _webClient.UploadFileProgress += this.OnUploadFileProgress;
            _webClient.DownloadDataProgress += this.OnDownloadDataProgress;
        }

        private void OnSessionClosed()
        {
            // Copying the delegate first keeps an unsubscribe on another thread from nulling it
            // between the check and the call; the two progress relays below follow the same
            // pattern.
            EventHandler handler = SessionClosed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler SessionClosed;

        public void SetConnectionTimeout(int timeout)
        {
            _webClient.SetConnectTimeout(timeout);
        }

        public void SetReadTimeout(int timeout)
        {
            _webClient.SetReadTimeout(timeout);
        }

        /// <summary>
        /// Serializes value to JSON, posts it and deserializes the reply into T; a cancelled
        /// session throws before anything is sent.
        /// </summary>
        public T PostAsJson<T>(string path, object value, bool showProgress)
        {
            EnsureSessionNotCancelled();

            string json = _jsonConverter.SerializeObject(value);

            var result = _webClient.UploadString(path, json, showProgress);

            return _jsonConverter.DeserializeObject<T>(result);
        }

        public T PostValues<T>(string path, NameValueCollection data)
        {
            EnsureSessionNotCancelled();

            // The reader owns the response stream and disposes it when the block ends.
            using (var stream = new StreamReader(_webClient.UploadValues(path, data)))
            {
                var result = stream.ReadToEnd();
                return _jsonConverter.DeserializeObject<T>(result);
            }
        }

        public byte[] DownloadData(string address, bool showProgress)
        {
            EnsureSessionNotCancelled();

            return _webClient.DownloadData(address, showProgress);
        }

        public void DownloadDataToFile(string address, string path, bool showProgress, bool restrictConcurrency)
        {
            EnsureSessionNotCancelled();

            _webClient.DownloadDataToFile(address, path, showProgress, restrictConcurrency);
        }

        public void DownloadDataToFileFromFullyQualifiedUri(string address, string path, bool showProgress, bool restrictConcurrency)
        {
            EnsureSessionNotCancelled();

            _webClient.DownloadDataToFileFromFullyQualifiedUri(address, path, showProgress, restrictConcurrency);
        }

        /// <summary>
        /// Rejects a null or empty address before the cancellation check; the whole response is
        /// read into one string before deserializing.
        /// </summary>
        public T DownloadData<T>(string address)
        {
            Ensure.ArgumentNotNullOrEmptyString(address, "address");

            EnsureSessionNotCancelled();

            Stream stream = _webClient.OpenRead(address, false);

            try
            {
                using (var reader = new StreamReader(stream))
                {
                    // Once the reader owns the stream, clearing the local makes the finally block
                    // skip it so it is disposed once; if the StreamReader constructor throws, the
                    // finally block still disposes it.
                    stream = null;

                    return _jsonConverter.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        public void UploadStream(string address, string fileName, Stream content)
        {
            EnsureSessionNotCancelled();

            // Up to three tries per upload, carried out inside the web client.
            _webClient.UploadStreamWithRetries(address, fileName, content, 3);
        }

        public void UploadFile(string address, string filePath)
        {
            EnsureSessionNotCancelled();

            _webClient.UploadFileWithRetries(address, filePath, 3);
        }

        public string UploadString(string address, string data)
        {
            EnsureSessionNotCancelled();

            // Unlike PostAsJson, no progress is shown and the reply comes back as raw text.
            return _webClient.UploadString(address, data, false);
        }

        /// <summary>
        /// The caller receives the open stream and must dispose it.
        /// </summary>
        public Stream OpenRead(string address, bool showProgress)
        {
            EnsureSessionNotCancelled();

            return _webClient.OpenRead(address, showProgress);
        }

        private void OnUploadFileProgress(object sender, UploadFileProgressEventArgs e)
        {
            EventHandler<UploadFileProgressEventArgs> handler = UploadFileProgress;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;

        private void OnDownloadDataProgress(object sender, DownloadDataProgressEventArgs e)
        {
            EventHandler<DownloadDataProgressEventArgs> handler = DownloadDataProgress;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<DownloadDataProgressEventArgs> DownloadDataProgress;

        /// <summary>
        /// CompareExchange reads and resets the flag in one step: if it was 1 it becomes 0 and this
        /// call throws, so one Cancel fails exactly one following request and later requests go
        /// through.
        /// </summary>
        private void EnsureSessionNotCancelled()
        {
            var original = Interlocked.CompareExchange(ref _sessionCancelled, 0, 1);

            if (original == 1)
            {
                throw new ClientSessionCanceledException();
            }
        }

        public void Cancel()
        {
            Interlocked.Exchange(ref _sessionCancelled, 1);
        }

        /// <summary>
        /// Handlers are removed before the web client is disposed, so later progress callbacks no
        /// longer reach subscribers; SessionClosed is raised only on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _webClient.UploadFileProgress -= this.OnUploadFileProgress;
                _webClient.DownloadDataProgress -= this.OnDownloadDataProgress;
                _webClient.Dispose();

                this.OnSessionClosed();
            }

            base.Dispose(disposing);
        }
    }
}

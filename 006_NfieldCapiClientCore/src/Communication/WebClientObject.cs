/*
 * Performs HTTP transfers over Java HttpURLConnection: downloads into memory or to a file, JSON
 * posts of strings or name/value pairs, and multipart file uploads. Every request goes through
 * ConnectTo, which resolves the address against the base URI unless it is flagged as absolute,
 * applies timeouts and common headers, and returns a connection the caller disposes. Statuses of
 * 400 or higher raise ConnectException. File downloads and uploads are repeated through
 * IRetryUtility, and their concurrency can be capped by two semaphores sized from the
 * EnhancedSyncing setting. Progress events report amounts since the previous report, not running
 * totals.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using global::Java.Net;
    using Newtonsoft.Json.Linq;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using Serilog;

    /// <summary>
    /// HTTP client.
    /// </summary>
    [Binding(typeof(IWebClient))]
    public sealed class WebClientObject : DisposableObject, IWebClient
    {
        /// <summary>
        /// The default buffer size
        /// </summary>
        private const int BlockSize = 16384;

        /// <summary>
        /// Report progress every N blocks.
        /// </summary>
        private const int ProgressReportFrequency = 20;

        /// <summary>
        /// The log
        /// </summary>
        private readonly ILogger _log;

        /// <summary>
        /// The user agent
        /// </summary>
        private readonly string _userAgent;

        /// <summary>
        /// The base URI
        /// </summary>
        private readonly URI _baseUri;

        /// <summary>
        /// The capi client version
        /// </summary>
        private readonly string _capiClientVersion;
        private readonly IRetryUtility _retryUtility;
        private readonly IApplicationSettings _applicationSettings;
        /// <summary>
        /// Zero means not yet computed; MaximumAllowedThreads fills it from EnhancedSyncing on
        /// first read.
        /// </summary>
        private int _maximumAllowedThreads;
        /// <summary>
        /// Caps concurrent file downloads that ask for restricted concurrency; e.g. a "medium"
        /// setting lets 10 run at once and an eleventh waits.
        /// </summary>
        private readonly SemaphoreSlim _downloadSemaphore;
        /// <summary>
        /// Caps concurrent multipart uploads, which always take it, at the same count as downloads.
        /// </summary>
        private readonly SemaphoreSlim _uploadSemaphore;

        /// <summary>
        /// Gets the maximum allowed threads.
        /// </summary>
        /// <value>
        /// The maximum allowed threads.
        /// </value>
        private int MaximumAllowedThreads
        {
            get
            {
                // The lock keeps two first readers from computing the value at the same time.
                lock (_setConcurrencyLocker)
                {
                    if (_maximumAllowedThreads == 0)
                    {
                        SetMaximumAllowedThreads();
                    }
                }

                return _maximumAllowedThreads;
            }
        }

        /// <summary>
        /// Milliseconds, as URLConnection expects: 45 seconds to connect and 5 minutes per read.
        /// SetCommonParameters copies them onto each new connection, so the setters affect only
        /// connections opened afterwards.
        /// </summary>
        private int _connectionTimeout = 45000;
        private int _readTimeout = 300000;
        private readonly object _setConcurrencyLocker = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="WebClientObject" /> class.
        /// </summary>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="capiClientVersion">The capi client version.</param>
        /// <param name="refreshCookieStore">if set to <c>true</c> [refresh cookie store].</param>
        /// <param name="log">The log.</param>
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#")]
        public WebClientObject(string baseUri, string userAgent, string capiClientVersion, bool refreshCookieStore, ILogger log, IRetryUtility retryUtility, IApplicationSettings applicationSettings)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(retryUtility, "retryUtility");

            // On Android the default cookie manager does not exist so we force one if required.
            if (refreshCookieStore)
            {
                // CookieHandler.Default is process-wide, so this new manager replaces cookie
                // handling for every Java URL connection in the app.
                CookieHandler.Default = new CookieManager();
            }

            // Relative addresses passed to the transfer methods are resolved against this URI in
            // ConnectTo.
            _baseUri = new URI(baseUri);
            _userAgent = userAgent;
            _capiClientVersion = capiClientVersion;
            _retryUtility = retryUtility;
            _log = log.ForContext(GetType());
            _applicationSettings = applicationSettings;
            // Must follow the _applicationSettings assignment: the first read of
            // MaximumAllowedThreads calls SetMaximumAllowedThreads, which reads EnhancedSyncing.
            // Both semaphores start with every slot free.
            _downloadSemaphore = new SemaphoreSlim(MaximumAllowedThreads, MaximumAllowedThreads);
            _uploadSemaphore = new SemaphoreSlim(MaximumAllowedThreads, MaximumAllowedThreads);
        }

        /// <summary>
        /// Sets the connect timeout.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        public void SetConnectTimeout(int timeout)
        {
            _connectionTimeout = timeout;
        }

        /// <summary>
        /// Sets the read timeout.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        public void SetReadTimeout(int timeout)
        {
            _readTimeout = timeout;
        }

        /// <summary>
        /// Downloads the data.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>Data in byte array format</returns>
        public byte[] DownloadData(string address, bool showProgress)
        {
            // OpenRead hands back a rewound MemoryStream, so ToArray copies its full content; the
            // null branch covers any other stream type.
            var memoryStream = OpenRead(address, showProgress) as MemoryStream;
            return memoryStream == null ? null : memoryStream.ToArray();
        }

        /// <summary>
        /// Downloads the data.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="path">The local filename</param>
        public void DownloadDataToFile(string address, string path, bool showProgress, bool restrictConcurrency) =>
            OpenReadIntoFileWithRetries(address, path, showProgress, false, restrictConcurrency);

        /// <summary>
        /// The address is used as an absolute URI instead of being resolved against the base URI.
        /// </summary>
        public void DownloadDataToFileFromFullyQualifiedUri(string address, string path, bool showProgress, bool restrictConcurrency) 
            => OpenReadIntoFileWithRetries(address, path, showProgress, true, restrictConcurrency);

        /// <summary>
        /// Opens the read.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>memory stream</returns>
        public Stream OpenRead(string address, bool showProgress)
        {
            // Holds the stream only while it may still need disposal: it is set to null just
            // before returning, so the finally block disposes it only when reading fails.
            MemoryStream memoryStream = null;

            try
            {
                using (var connection = ConnectTo(address))
                {
                    connection.DoInput = true;

                    // Error statuses throw here, before any buffer or stream is allocated.
                    EnsureConnectionStatusOk(connection);

                    memoryStream = new MemoryStream();
                    var buffer = new byte[BlockSize];
                    int blockSize;
                    var blockCount = 0;
                    long progress = 0;

                    if (showProgress)
                    {
                        // An initial zero-byte report lets listeners see the download start before
                        // any data arrives.
                        OnDownloadDataProgress(0);
                    }

                    while ((blockSize = connection.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (showProgress)
                        {
                            blockCount++;
                            // The count is checked before the current block is written, so with
                            // full 16384-byte blocks the first report carries 19 blocks (311296
                            // bytes) and later ones 20 blocks (327680 bytes).
                            if (blockCount % ProgressReportFrequency == 0)
                            {
                                OnDownloadDataProgress(memoryStream.Position - progress);
                                progress = memoryStream.Position;
                            }
                        }

                        memoryStream.Write(buffer, 0, blockSize);
                    }

                    if (showProgress)
                    {
                        // The final report covers whatever the periodic reports missed, so all
                        // reported amounts add up to the total length.
                        OnDownloadDataProgress(memoryStream.Position - progress);
                    }

                    // Rewound so the caller reads from the start.
                    memoryStream.Position = 0;

                    var result = memoryStream;
                    memoryStream = null;

                    return result;
                }
            }
            finally
            {
                memoryStream?.Dispose();
            }
        }

        private void OpenReadIntoFileWithRetries(string address, string path, bool showProgress, bool isFullyQualifiedUri, bool restrictConcurrency)
        {
            Action doWork = () => OpenReadIntoFile(address, path, showProgress, isFullyQualifiedUri, restrictConcurrency);
            // Each attempt reopens the file with FileMode.Create, truncating what a failed attempt
            // left behind, and connects again; 3 is passed as the retry count.
            var result = _retryUtility.Retry(doWork, 3);

            // Only MaxAttemptFailure throws, wrapping the last exception with the target path;
            // other statuses return normally.
            switch (result.Status)
            {
                case RetryStatus.Success:
                    break;
                case RetryStatus.MaxAttemptFailure:
                    throw new CapiSyncFailedException("Could not download file: {0}".FormatInvariant(path), result.LastException);
            }
        }

        /// <summary>
        /// Opens the read.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="path">File path</param>
        private void OpenReadIntoFile(string address, string path, bool showProgress, bool isFullyQualifiedUri, bool restrictConcurrency)
        {
            // The same flag guards the Release in finally, so each Wait is paired with exactly one
            // Release even when the transfer throws.
            if (restrictConcurrency)
            {
                _downloadSemaphore.Wait();
            }

            try
            {
                // The file is created or truncated before connecting, so a failed status check or
                // read leaves an empty or partial file until a retry overwrites it.
                using (var fileStream = System.IO.File.Open(path, FileMode.Create, FileAccess.Write))
                {
                    using (var connection = ConnectTo(address, isFullyQualifiedUri))
                    {
                        connection.DoInput = true;

                        EnsureConnectionStatusOk(connection);

                        var buffer = new byte[BlockSize];
                        int blockSize;
                        var blockCount = 0;
                        long progress = 0;

                        // Same block-counting progress as OpenRead, but without the initial zero
                        // report.
                        while ((blockSize = connection.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (showProgress)
                            {
                                blockCount++;

                                if (blockCount % ProgressReportFrequency == 0)
                                {
                                    OnDownloadDataProgress(fileStream.Position - progress);
                                    progress = fileStream.Position;
                                }
                            }

                            fileStream.Write(buffer, 0, blockSize);
                        }

                        if (showProgress)
                        {
                            OnDownloadDataProgress(fileStream.Position - progress);
                        }
                    }

                    // Flush(true) asks the OS to write the data through to the storage device
                    // before the file is closed.
                    fileStream.Flush(true);
                }
            }
            finally
            {
                if (restrictConcurrency)
                {
                    _downloadSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Uploads the values.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="data">The data.</param>
        /// <returns>Result of POST</returns>
        public Stream UploadValues(string address, NameValueCollection data)
        {
            Ensure.ArgumentNotNull(data, "data");

            Stream result = null;

            try
            {
                using (var connection = ConnectTo(address))
                {
                    connection.RequestMethod = "POST";
                    connection.DoOutput = true;
                    connection.DoInput = true;
                    connection.SetRequestProperty("Content-Type", "application/json; charset=utf-8");

                    var jObject = new JObject();
                    // Each key becomes one string property of a JSON object; e.g. keys a and b
                    // with values 1 and 2 give an object with properties "a": "1" and "b": "2".
                    foreach (string key in data.AllKeys)
                    {
                        // ReSharper disable once AssignNullToNotNullAttribute
                        jObject.Add(key, data[key]);
                    }

                    var toWrite = jObject.ToString();

                    // Disposing the writer closes the output stream, completing the request body
                    // before the response status is read.
                    using (var wr = new StreamWriter(connection.OutputStream))
                    {
                        wr.Write(toWrite);
                    }

                    // Reading the response code makes the connection wait for the server's reply.
                    EnsureConnectionStatusOk(connection);

                    result = new MemoryStream();
                    // The whole response body is buffered in memory and rewound; the null
                    // assignment below hands ownership to the caller, so finally disposes it only
                    // on failure.
                    connection.InputStream.CopyTo(result);
                    result.Position = 0;

                    var returnValue = result;
                    result = null;
                    return returnValue;
                }
            }
            finally
            {
                result?.Dispose();
            }
        }

        /// <summary>
        /// Uploads the string.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="data">The data.</param>
        /// <returns>Result of POST</returns>
        public string UploadString(string address, string data, bool showProgress)
        {
            Ensure.ArgumentNotNull(data, "data");

            using (var connection = ConnectTo(address))
            {
                connection.RequestMethod = "POST";
                connection.DoOutput = true;
                connection.DoInput = true;
                connection.SetRequestProperty("Content-Type", "application/json; charset=utf-8");

                using (var wr = new StreamWriter(connection.OutputStream))
                {
                    _log.Debug("Starting upload of string of length {0}", data.Length);

                    var progressValue = 0L;
                    // Write data in chunks to avoid out of memory exception
                    const int blockSize = 5000;
                    var offset = 0;
                    while (offset < data.Length)
                    {
                        // With progress, the text goes out in 5000-character chunks, e.g. 12000
                        // characters as 5000, 5000 and 2000 with a report after each; without it,
                        // one write sends everything and the loop runs once. An empty string posts
                        // an empty body.
                        var currentBlockSize = (showProgress) ? Math.Min(blockSize, data.Length - offset) : data.Length;
                        wr.Write(data.Substring(offset, currentBlockSize));
                        wr.Flush();
                        offset = offset + currentBlockSize;

                        if (showProgress)
                        {
                            // Reports count characters written in this chunk, not encoded bytes.
                            OnUploadFileProgress(offset - progressValue);
                            progressValue = offset;
                        }
                    }

                    _log.Debug("Finished upload of string of length {0}", data.Length);
                }

                // Checked only after the writer is disposed, so the full body has been sent.
                EnsureConnectionStatusOk(connection);

                using (var reader = new StreamReader(connection.InputStream))
                {
                    _log.Debug("Start reading input stream");
                    var result = reader.ReadToEnd();
                    _log.Debug("Finished reading input stream");
                    return result;
                }
            }
        }

        public void UploadFileWithRetries(string address, string filePath, int maxRetryCount)
        {
            // Only the file name, without directories, is sent in the form data; the file stays
            // open across all attempts and is closed afterwards.
            var fileName = Path.GetFileName(filePath);
            using (var content = File.OpenRead(filePath))
            {
                UploadStreamWithRetries(address, fileName, content, maxRetryCount);
            }
        }

        public void UploadStreamWithRetries(string address, string fileName, Stream content, int maxRetryCount)
        {
            // The same stream is reused on every attempt and is rewound to its starting position
            // first, so each attempt sends the whole content.
            var startPosition = content.Position;
            Action doWork = () =>
            {
                content.Position = startPosition;
                UploadFileAsStream(address, fileName, content);
            };
            // Once the retries are used up, the last exception is wrapped in
            // CapiSyncFailedException naming the file; other statuses return normally.
            var result = _retryUtility.Retry(doWork, maxRetryCount);

            switch (result.Status)
            {
                case RetryStatus.Success:
                    break;
                case RetryStatus.MaxAttemptFailure:
                    throw new CapiSyncFailedException("Could not upload file: {0}".FormatInvariant(fileName), result.LastException);
            }
        }

        /// <summary>
        /// Occurs when [upload file progress].
        /// </summary>
        public event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;

        private void OnUploadFileProgress(long progress)
        {
            // BytesUploaded holds the amount since the previous report, not a running total.
            UploadFileProgress?.Invoke(this, new UploadFileProgressEventArgs {BytesUploaded = progress});
        }

        /// <summary>
        /// Occurs when [download data progress].
        /// </summary>
        public event EventHandler<DownloadDataProgressEventArgs> DownloadDataProgress;

        private void OnDownloadDataProgress(long progress)
        {
            DownloadDataProgress?.Invoke(this, new DownloadDataProgressEventArgs {BytesDownloaded = progress});
        }

        /// <summary>
        /// Uploads the file as stream.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="content">The content.</param>
        private void UploadFileAsStream(string address, string fileName, Stream content)
        {
            // Unlike downloads, every upload attempt takes a slot, so at most
            // MaximumAllowedThreads uploads run at once; the slot is freed in finally even when
            // the attempt throws.
            _uploadSemaphore.Wait();

            try
            {
                using (var connection = ConnectTo(address))
                {
                    connection.RequestMethod = "POST";
                    connection.DoOutput = true;
                    connection.DoInput = true;

                    // Set connection to have no internal buffer and 
                    // make it write straight through to the socket stream
                    connection.SetChunkedStreamingMode(0);
                    // The boundary is twelve dashes followed by the current tick count in
                    // lowercase hex, e.g. a tick count of 255 gives ------------ff.
                    var boundary = string.Format(CultureInfo.InvariantCulture, "------------{0:x}", DateTime.Now.Ticks);

                    connection.SetRequestProperty("Content-Type", string.Format(CultureInfo.InvariantCulture, "multipart/form-data; boundary={0}", boundary));

                    var boundaryBinary = Encoding.UTF8.GetBytes(boundary);

                    using (var dataStream = connection.OutputStream)
                    {
                        // Body layout: -- plus the boundary and CRLF, the part headers, the raw
                        // file bytes, then CRLF, -- plus the boundary plus -- and CRLF as the
                        // closing delimiter of multipart/form-data.
                        dataStream.WriteByte((byte) '-');
                        dataStream.WriteByte((byte) '-');
                        dataStream.Write(boundaryBinary, 0, boundaryBinary.Length);
                        dataStream.WriteByte((byte) '\r');
                        dataStream.WriteByte((byte) '\n');

                        var contentMimeType = "application/octet-stream";
                        // Declares a single form field named file, carrying the given file name
                        // and a generic binary content type; the blank line ends the part headers.
                        var multipartHttpFormat = string.Format(
                          CultureInfo.InvariantCulture,
                          "Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: {1}\r\n\r\n",
                          fileName,
                          contentMimeType);

                        var formData = Encoding.UTF8.GetBytes(multipartHttpFormat);
                        dataStream.Write(formData, 0, formData.Length);

                        const int ChunkSize = BlockSize;
                        var buffer = new byte[ChunkSize];
                        int blockSize;
                        long progress = 0;

                        while ((blockSize = content.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            dataStream.Write(buffer, 0, blockSize);
                            dataStream.Flush();

                            // For a stream read from position 0, each report equals the chunk just
                            // sent, at most 16384 bytes.
                            OnUploadFileProgress(content.Position - progress);
                            progress = content.Position;
                        }

                        dataStream.WriteByte((byte)'\r');
                        dataStream.WriteByte((byte)'\n');
                        dataStream.WriteByte((byte)'-');
                        dataStream.WriteByte((byte)'-');
                        dataStream.Write(boundaryBinary, 0, boundaryBinary.Length);
                        dataStream.WriteByte((byte)'-');
                        dataStream.WriteByte((byte)'-');
                        dataStream.WriteByte((byte)'\r');
                        dataStream.WriteByte((byte)'\n');
                    }

                    // Opening the input stream waits for the server's response; the body is
                    // discarded unread.
                    connection.InputStream.Close();

                    return;
                }
            }
            finally
            {
                _uploadSemaphore.Release();
            }
        }

        private void SetCommonParameters(URLConnection connection)
        {
            connection.ConnectTimeout = _connectionTimeout;
            connection.ReadTimeout = _readTimeout;
            connection.AddHeader("UserAgent", _userAgent);
            // Connection: close asks the server to end the connection after one response, so
            // connections are not kept alive between requests.
            connection.SetRequestProperty("Connection", "close");

            // The version header is omitted when the value is null or empty.
            if (!string.IsNullOrEmpty(_capiClientVersion))
            {
                connection.AddHeader("CapiClientVersion", _capiClientVersion);
            }
        }

        /// <summary>
        /// Ensures the response status of the connection is not an error.
        /// </summary>
        /// <param name="connection">The connection.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void EnsureConnectionStatusOk(HttpURLConnection connection)
        {
            var result = connection.ResponseCode;

            // Anything below 400, including redirects, counts as success; e.g. 404 is logged and
            // thrown as a ConnectException whose text holds 404 and the server's reason phrase.
            if (result < 400)
            {
                return;
            }

            var message = string.Format(
                CultureInfo.CurrentCulture,
                "Http Response Code: {0} and message: {1}",
                result,
                connection.ResponseMessage);

            _log.Error(message);

            throw new ConnectException(message);
        }

        private HttpURLConnection ConnectTo(string path, bool isFullyQualifiedUri = false)
        {
            // Only spaces are escaped, e.g. my file.zip becomes my%20file.zip; other characters
            // reach URI parsing unchanged.
            path = path.Replace(" ", "%20");
            _log.Debug("ConnectTo: {0}", path);
            // A relative path is resolved against the base URI, e.g. sync/file against a base
            // ending in /api/ gives a URI ending in /api/sync/file. The intermediate Java URI and
            // URL wrappers are disposed here, while the returned connection belongs to the caller.
            using (var resolved = isFullyQualifiedUri ? URI.Create(path) : _baseUri.Resolve(path))
            {
                using (var url = resolved.ToURL())
                {
                    var connection = (HttpURLConnection) url.OpenConnection();
                    SetCommonParameters(connection);

                    return connection;
                }
            }
        }

        private void SetMaximumAllowedThreads()
        {
            // high gives 20 and medium gives 10; any other value, including null or a different
            // letter case, gives 1, so each semaphore then allows one transfer at a time.
            switch (_applicationSettings.EnhancedSyncing)
            {
                case "high":
                    _maximumAllowedThreads = 20;
                    break;
                case "medium":
                    _maximumAllowedThreads = 10;
                    break;
                default:
                    _maximumAllowedThreads = 1;
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Frees the base URI wrapper and both semaphores on explicit disposal only.
                _baseUri.Dispose();
                _downloadSemaphore.Dispose();
                _uploadSemaphore.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

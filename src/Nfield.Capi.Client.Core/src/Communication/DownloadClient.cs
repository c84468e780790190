namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    using Nfield.Capi.Client.Core.FormsInterfaces;
    using Nfield.Capi.Client.Core.Utilities;

    using Serilog;

    using TordeRia;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    /// <summary>
    /// Downloads over the API HttpClient. An address is either a full URL (a shared access URL)
    /// or a path below the current API address.
    /// </summary>
    public class DownloadClient : IDownloadClient
    {
        private const int MaxRetryCount = 3;

        /// <summary>
        /// Restricted downloads run one at a time.
        /// </summary>
        private static readonly SemaphoreSlim RestrictedDownloads = new SemaphoreSlim(1, 1);

        private readonly HttpClient _httpClient;
        private readonly ILogger _log;
        private readonly IServiceRetryUtility _retryUtility;
        private readonly ISettingsManager _settingsManager;
        private readonly IFileAccess _fileAccess;

        public DownloadClient(HttpClient httpClient, ILogger log, IServiceRetryUtility retryUtility, ISettingsManager settingsManager, IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(httpClient, nameof(httpClient));
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(retryUtility, nameof(retryUtility));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));

            _httpClient = httpClient;
            _log = log.ForContext(GetType());
            _retryUtility = retryUtility;
            _settingsManager = settingsManager;
            _fileAccess = fileAccess;
        }

        /// <summary>
        /// 81920 bytes (80 KiB) per read; progress receives the byte count of each read.
        /// </summary>
        public int BufferSize { get; set; } = 81920;

        public async Task<byte[]> DownloadDataAsync(string address, Action<long> progress, CancellationToken cancellationToken)
        {
            using (var result = new MemoryStream())
            {
                await CopyToAsync(address, result, progress, cancellationToken).ConfigureAwait(false);
                // The whole body is held in memory before the array is returned.
                return result.ToArray();
            }
        }

        /// <summary>
        /// Retried up to three times; each try writes the file anew, and the last failure is thrown.
        /// </summary>
        public async Task DownloadDataToFileAsync(string address, string path, Action<long> progress, bool restrictConcurrency, CancellationToken cancellationToken)
        {
            // The semaphore is static, so the one-at-a-time limit spans every DownloadClient. A
            // cancelled wait throws before the try, so no release happens for it.
            if (restrictConcurrency)
            {
                await RestrictedDownloads.WaitAsync(cancellationToken).ConfigureAwait(false);
            }

            try
            {
                Exception lastError = null;
                // If RetryAsync returns without a successful attempt, done stays false and the
                // last recorded error is thrown instead.
                var done = false;
                await _retryUtility.RetryAsync(
                    async () =>
                    {
                        try
                        {
                            using (var file = _fileAccess.Create(path))
                            {
                                // Progress is reported on every attempt, so a retried download
                                // reports more bytes than the file holds.
                                await CopyToAsync(address, file, progress, cancellationToken).ConfigureAwait(false);
                            }

                            done = true;
                        }
                        catch (Exception ex)
                        {
                            lastError = ex;
                            _log.Warning(ex, "Download to file failed");
                            throw;
                        }
                    },
                    MaxRetryCount).ConfigureAwait(false);

                if (!done)
                {
                    throw lastError ?? new InvalidOperationException("Download did not complete");
                }
            }
            finally
            {
                if (restrictConcurrency)
                {
                    RestrictedDownloads.Release();
                }
            }
        }

        public async Task<Stream> OpenReadAsync(string address, Action<long> progress, CancellationToken cancellationToken)
        {
            var result = new MemoryStream();
            await CopyToAsync(address, result, progress, cancellationToken).ConfigureAwait(false);
            // Rewound so the caller reads from the start; the caller owns and disposes the stream.
            result.Position = 0;
            return result;
        }

        private async Task CopyToAsync(string address, Stream target, Action<long> progress, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNullOrEmptyString(address, nameof(address));

            var baseUri = _httpClient.BaseAddress ?? _settingsManager.GetApiUri();
            var uri = baseUri == null ? new Uri(address) : new Uri(baseUri, address);
            // Only the headers are awaited, so the body is streamed in chunks and not buffered
            // whole.
            using (var response = await _httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // The error body goes into the ApiException so the server's message is kept.
                    var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    throw new ApiException("Download of " + uri.AbsolutePath + " failed with status " + (int)response.StatusCode, (int)response.StatusCode, body);
                }

                using (var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
                {
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                        progress?.Invoke(read);
                    }
                }
            }
        }
    }
}

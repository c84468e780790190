namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provide download services
    /// </summary>
    public interface IDownloadClient
    {
        /// <summary>
        /// Gets or sets the size of BufferSize
        /// </summary>
        int BufferSize { get; set; }

        /// <summary>
        /// Download data
        /// </summary>
        /// <param name="address">
        /// A <see cref="string"/> value, the url of the download source
        /// </param>
        /// <param name="progress">
        /// An <see cref="Action{paramType1}"/> delegate that execute while downloading
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> uses to cancel current request
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}"/>
        /// </returns>
        Task<byte[]> DownloadDataAsync(
            string address, Action<long> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Download file
        /// </summary>
        /// <param name="address">
        /// A <see cref="string"/> value, the url of the download source
        /// </param>
        /// <param name="path">
        /// A <see cref="string"/> value, the path to save the file
        /// </param>
        /// <param name="progress">
        /// An <see cref="Action{paramType1}"/> delegate that execute while downloading
        /// </param>
        /// <param name="restrictConcurrency">
        /// A <see cref="bool"/> value, check if restrict concurrency is needed
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> uses to cancel current request
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}"/>
        /// </returns>
        Task DownloadDataToFileAsync(
            string address, 
            string path, 
            Action<long> progress, 
            bool restrictConcurrency, 
            CancellationToken cancellationToken);

        /// <summary>
        /// Opens a stream from an asynchronous source.
        /// </summary>
        /// <param name="address">
        /// A <see cref="string"/> value, the url of the download source
        /// </param>
        /// <param name="progress">
        /// An <see cref="Action{paramType1}"/> delegate that execute while downloading
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> uses to cancel current request
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}"/>
        /// </returns>
        Task<Stream> OpenReadAsync(
            string address, Action<long> progress, CancellationToken cancellationToken);
    }
}

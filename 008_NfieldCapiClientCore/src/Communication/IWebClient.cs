/*
 * HTTP transfer operations: reading, downloading to bytes or a file, posting form values and
 * strings, and uploading files or streams, with progress events for both directions. Connect and
 * read timeouts are set separately.
 */
using System;
using System.Collections.Specialized;
using System.IO;

namespace Nfield.Capi.Client.Core.Communication
{
    /// <summary>
    /// Interface mapping to public WebClient members
    /// </summary>
    public interface IWebClient : IDisposable
    {
        void SetConnectTimeout( int timeout );

        void SetReadTimeout( int timeout );

        Stream OpenRead( string address, bool showProgress);

        byte[] DownloadData( string address, bool showProgress);

        void DownloadDataToFile( string address, string path, bool showProgress, bool restrictConcurrency);

        void DownloadDataToFileFromFullyQualifiedUri( string address, string path, bool showProgress, bool restrictConcurrency);

        Stream UploadValues( string address, NameValueCollection data);

        string UploadString( string address, string data, bool showProgress );

        /// <summary>
        /// Both upload calls take maxRetryCount directly, unlike the upload calls of
        /// IClientSession, which have no such argument.
        /// </summary>
        void UploadFileWithRetries( string address, string filePath, int maxRetryCount );

        void UploadStreamWithRetries( string address, string fileName, Stream content, int maxRetryCount );

        event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;

        event EventHandler<DownloadDataProgressEventArgs> DownloadDataProgress;
    }
}

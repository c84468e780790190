/*
 * A disposable session for server calls: it posts JSON or form values, downloads to bytes, a file
 * or a stream, uploads strings, files and streams, reports progress through events and can be
 * cancelled. SessionClosed tells listeners the session has ended.
 */
using System;
using System.Collections.Specialized;
using System.IO;

namespace Nfield.Capi.Client.Core.Communication
{
    public interface IClientSession : IDisposable
    {
        event EventHandler SessionClosed;

        // Methods
        void SetConnectionTimeout(int timeout);
        /// <summary>
        /// The caller picks T, the type returned for the response.
        /// </summary>
        T PostAsJson<T>( string path, object value, bool showProgress);
        T PostValues<T>(string path, NameValueCollection data);
        byte[] DownloadData(string address, bool showProgress);
        void DownloadDataToFile( string address, string path, bool showProgress, bool restrictConcurrency);
        void DownloadDataToFileFromFullyQualifiedUri( string address, string path, bool showProgress, bool restrictConcurrency);
        T DownloadData<T>(string address);
        void UploadStream( string address, string fileName, Stream content);
        void UploadFile( string address, string filePath);
        string UploadString( string address, string data );
        Stream OpenRead(string address, bool showProgress);
        event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;
        event EventHandler<DownloadDataProgressEventArgs> DownloadDataProgress;
        void Cancel();
    }
}

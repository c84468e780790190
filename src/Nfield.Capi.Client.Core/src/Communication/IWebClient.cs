/*
 * Contract for a disposable web client with a connect timeout, async reads, value and string
 * uploads, and file and stream uploads that take a maximum retry count, as IRetryUtility.Retry
 * does.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Threading.Tasks;

    public interface IWebClient : IDisposable
    {
        void SetConnectTimeout(int timeout);

        Task<Stream> OpenReadAsync(string address, bool showProgress);

        Stream UploadValues(string address, NameValueCollection data);

        string UploadString(string address, string data, bool showProgress);

        void UploadFileWithRetries(string address, string filePath, int maxRetryCount);

        void UploadStreamWithRetries(string address, string fileName, Stream content, int maxRetryCount);
    }
}

/*
 * Contract for a disposable server session: sign-in, JSON and form posts, string, file and stream
 * uploads, and events for upload progress and session closing.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Threading.Tasks;

    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    public interface IClientSession : IDisposable
    {
        Task<SignInResult> SignInAsync(string domainName, string userName, string password, string versionNumber);

        /// <summary>
        /// This overload adds a domain id to the same sign-in arguments; both overloads return the
        /// server's SignInResult.
        /// </summary>
        Task<SignInResult> SignInAsync(string domainName, string userName, string password, string versionNumber, string domainId);

        event EventHandler SessionClosed;

        void SetConnectionTimeout(int timeout);

        /// <summary>
        /// Posting and uploading are synchronous here, unlike sign-in.
        /// </summary>
        T PostAsJson<T>(string path, object value, bool showProgress);

        T PostValues<T>(string path, NameValueCollection data);

        void UploadStream(string address, string fileName, Stream content);

        void UploadFile(string address, string filePath);

        string UploadString(string address, string data);

        event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;

        /// <summary>
        /// Cancels upload or download processes currently executed in this session object.
        /// </summary>
        void Cancel();
    }
}

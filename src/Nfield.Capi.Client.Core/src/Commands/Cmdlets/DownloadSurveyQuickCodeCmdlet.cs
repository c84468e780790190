/*
 * Keeps the local quick code file of a survey in step with the hash the caller supplies. It checks
 * the survey's ".qck" file under the root path against that hash and downloads only when the hash
 * has changed. Without an access URL, the quick code is fetched through the quick code client and
 * saved with its hash by the survey writer. With a URL, it is streamed into the temp path with
 * progress reported to the progress bar, and the hash is then written for that temp file. The
 * result tells the caller whether a download took place.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// downloads the quick code of the selected survey 
    /// and writes it together with the md5 hash into filesystem.
    /// </summary>
    [CmdletDefinition("DownloadSurveyQuickCode")]
    internal sealed class DownloadSurveyQuickCodeCmdlet : CmdletWithResultBaseAsync<bool, DownloadSurveyQuickCodeParameters>
    {
        #region Private Members

        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly ISurveyWriter _surveyWriter;
        private readonly IQuickCodeClient _quickCodeClient;
        private readonly IDownloadClient _downloadClient;
        private readonly IProgressBar _progressBar;
        
        #endregion

        #region Ctor

        public DownloadSurveyQuickCodeCmdlet(IPathProvider pathProvider, IFileHasher fileHasher, ISurveyWriter surveyWriter, IQuickCodeClient quickCodeClient, IDownloadClient downloadClient, IProgressBar progressBar)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileHasher, "fileHasher");
            Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");
            Ensure.ArgumentNotNull(quickCodeClient, "quickCodeClient");
            Ensure.ArgumentNotNull(downloadClient, "downloadClient");
            Ensure.ArgumentNotNull(progressBar, "progressBar");

            this._pathProvider = pathProvider;
            this._fileHasher = fileHasher;
            this._surveyWriter = surveyWriter;
            this._quickCodeClient = quickCodeClient;
            this._downloadClient = downloadClient;
            this._progressBar = progressBar;
        }

        #endregion

        #region Methods

        protected override async Task<bool> ExecuteAsync(DownloadSurveyQuickCodeParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var surveyId = parameters.SurveyId;
            var quickCodeMd5 = parameters.QuickCodeMd5;
            var quickCodeAccessUri = parameters.QuickCodeAccessUri;
            // The file name is per survey; for example, survey "abc" maps to "abc.qck" under the
            // root path.
            var filePath = Path.Combine(this._pathProvider.RootPath, surveyId + ".qck");
            // The hash comparison is left to the file hasher. A true result both triggers the
            // download and becomes the return value.
            var newQuickCode = this._fileHasher.IsHashChanged(filePath, quickCodeMd5);

            if (newQuickCode)
            {
                await DownloadQuickCodeAsync(surveyId, quickCodeMd5, quickCodeAccessUri).ConfigureAwait(false);
            }

            // False means the stored quick code was kept and no network call was made.
            return newQuickCode;
        }

        private async Task DownloadQuickCodeAsync(string surveyId, string quickCodeMd5, string accessUrl)
        {
            // Only the URL branch below uses this temp path.
            var tempFilePath = Path.Combine(_pathProvider.TempPath, surveyId + ".qck");

            if (accessUrl == null)
            {
                // The whole response stream is turned into a byte array in memory before the
                // survey writer receives it, and the response is disposed after saving.
                using (var quickCodeResponse = await _quickCodeClient.GetAsync(surveyId, CancellationToken).ConfigureAwait(false))
                {
                    _surveyWriter.SaveSurveyFile(surveyId, quickCodeResponse.Stream.ToByteArray(), quickCodeMd5, ".qck");
                }
            }
            else
            {
                // Forwards each progress report of the byte transfer to the progress bar.
                Action<long> progress = bytesTransfered => _progressBar.OnDownloadDataProgress(bytesTransfered);
                await _downloadClient.DownloadDataToFileAsync(accessUrl, tempFilePath, progress, false, CancellationToken).ConfigureAwait(false);
                // WriteHash runs only after the awaited download has finished, so an exception
                // during the download means no hash is written for the temp file.
                _fileHasher.WriteHash(tempFilePath, quickCodeMd5);
            }
        }

        #endregion
    }
}

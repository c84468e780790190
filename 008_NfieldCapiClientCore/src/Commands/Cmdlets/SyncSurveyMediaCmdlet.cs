/*
 * Brings a survey's local media in line with the server's file list. It first downloads the files
 * listed for download in parallel to a temp location and records each file's expected hash. It
 * then deletes stored and temp files whose names are not on the server list. Finally it asks the
 * invoker which server files to copy, copies them and removes the survey's temp folder. All lists
 * arrive precomputed in the parameters, and this class compares them only by file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Threading;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncSurveyMedia")]
    internal sealed class SyncSurveyMediaCmdlet : CmdletBase<SyncSurveyParameters> 
    {
        #region Constructors

        public SyncSurveyMediaCmdlet(ILogger log, IClientSessionProvider clientSessionProvider, ISurveyWriter surveyWriter, 
            ICmdletInvoker cmdletInvoker, IPathProvider pathProvider, 
            IFileHasher fileHasher, IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileHasher, "fileHasher");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");
            
            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _surveyWriter = surveyWriter;
            _cmdletInvoker = cmdletInvoker;
            _pathProvider = pathProvider;
            _fileHasher = fileHasher;
            _parallelHandler = parallelHandler;
        }
        
        #endregion

        #region Public Methods

        protected override void Execute(SyncSurveyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            SurveyMediaFiles surveyMediaData = parameters.SurveyMediaFiles;
            string surveyId = surveyMediaData.SurveyId;

            // Delete the local media that is no longer on the server
            MediaDownloadFiles mediaFiles = surveyMediaData.MediaDownloadFiles;

            List<FileWithHash> mediaOnServer = mediaFiles.MediaOnServer.ToList();
            List<string> localSurveyMedia = mediaFiles.LocalSurveyMedia.ToList();
            List<FileWithHash> mediaToDownload = mediaFiles.MediaToDownload.ToList();
            // The parallel download is skipped entirely when nothing is listed for download.
            if (mediaToDownload.Any())
            {
                DownloadSurveyMediaFromBlob(mediaToDownload, surveyId);
            }

            // Except compares names with the default case-sensitive string comparison and also
            // drops duplicates. Example: local {a.jpg, b.jpg} and server {a.jpg, c.jpg} give
            // {b.jpg} to delete.
            var deleteMediaFiles = localSurveyMedia.Except(mediaOnServer.Select(m => m.FileName)).ToList();

            _surveyWriter.DeleteMediaFiles(surveyId, deleteMediaFiles, _pathProvider.SurveyImagesPath);

            // This query is deferred and runs when GetMediaToDownload enumerates it. It uses the
            // first deletion list even though deleteMediaFiles is reassigned below, because that
            // list object was passed as the argument. In the example it yields {a.jpg}.
            var validLocalFiles = localSurveyMedia.Except(deleteMediaFiles);

            // Temp files are filtered against the same server names, so a temp file whose name the
            // server no longer lists is deleted from the download temp path.
            deleteMediaFiles = mediaFiles.LocalMediaOnTempLocation.Except(mediaOnServer.Select(m => m.FileName)).ToList();

            _surveyWriter.DeleteMediaFiles(surveyId, deleteMediaFiles, _pathProvider.DownloadMediaFilesTempPath);

            // The invoker's result, not mediaToDownload, decides what is copied into place. It
            // receives the server list, the images path and the surviving local names.
            List<FileWithHash> validFilesForCopy = _cmdletInvoker.GetMediaToDownload(mediaOnServer, _pathProvider.SurveyImagesPath, validLocalFiles, surveyId).ToList();
            if(validFilesForCopy.Any())
            {
                _surveyWriter.CopyMedia(surveyId, validFilesForCopy);
                // The temp folder is removed only after a copy. When nothing needs copying, files
                // in the temp location are left in place.
                _surveyWriter.DeleteSurveyTempFolder(surveyId);
            }
        }

        private void DownloadSurveyMediaFromBlob(IEnumerable<FileWithHash> mediaToDownload, string surveyId)
        {
            try
            {
                // Each file becomes one ProcessDelegate call. A failure is logged once with the
                // survey id and then unwrapped as in the other sync cmdlets.
                _parallelHandler.Execute(mediaToDownload.ToList(),
                    fileWithHash => ProcessDelegate(surveyId, fileWithHash));
            }
            catch (Exception exception)
            {
                _log.WithCustomProperty("SurveyId", surveyId).Error(exception, "Downloading media for survey failed");
                if (exception.InnerException != null)
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        internal void ProcessDelegate(string surveyId, FileWithHash fileWithHash)
        {
            // Each file gets its own path under the survey's download temp location, keyed by
            // survey id and file name.
            string appFile = _pathProvider.DownloadMediaTempPath(surveyId, fileWithHash.FileName);

            // Only the part of the access URL before the first '?' is logged, so for "path?token"
            // only "path" appears. A null URL is logged as null.
            _log.WithCustomProperty("SurveyId", surveyId)
                .WithCustomProperty("SharedAccessUrl", fileWithHash.SharedAccessUrl == null ? null : fileWithHash.SharedAccessUrl.Split('?')[0])
                .WithCustomProperty("FilePath", appFile)
                .Debug("Downloading data from url to file");
            _clientSession.DownloadDataToFileFromFullyQualifiedUri(fileWithHash.SharedAccessUrl, appFile);

            // The hash is written only after the download returns. If the download throws, no hash
            // is recorded for that file.
            _fileHasher.WriteHash(appFile, fileWithHash.Hash);

        }
        #endregion

        #region Fields

        private readonly ILogger _log;
        private readonly IClientSession _clientSession;
        private readonly ISurveyWriter _surveyWriter;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly IParallelHandler _parallelHandler;

        #endregion
    }
}

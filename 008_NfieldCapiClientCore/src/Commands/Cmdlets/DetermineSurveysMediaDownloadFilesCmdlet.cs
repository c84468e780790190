namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.ExceptionServices;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Threading;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;

    /// <summary>
    /// This command determines the media files that should be downloaded in a survey 
    /// </summary>
    [CmdletDefinition(CmdletNames.DetermineSurveysMediaDownloadFiles)]
    internal class DetermineSurveysMediaDownloadFilesCmdlet : CmdletWithResultBase<IEnumerable<SurveyMediaFiles>, SurveyIdParameters>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IPathProvider _pathProvider;
        private readonly IParallelHandler _parallelHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="DetermineSurveysMediaDownloadFilesCmdlet"/> class
        /// </summary>
        /// <param name="cmdletInvoker">Cmdlet invoker dependency</param>
        /// <param name="pathProvider">Path provider dependency</param>
        /// <param name="parallelHandler">Parallel handler dependency</param>
        public DetermineSurveysMediaDownloadFilesCmdlet(ICmdletInvoker cmdletInvoker, IPathProvider pathProvider, IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");

            this._cmdletInvoker = cmdletInvoker;
            this._pathProvider = pathProvider;
            this._parallelHandler = parallelHandler;
        }

        /// <summary>
        /// Determines the media files that should be downloaded in one or all surveys
        /// </summary>
        /// <param name="parameters">Parameter containing the survey id. The survey id can be null or empty, which results that all surveys should be checked.</param>
        /// <returns>List with survey media files</returns>
        protected override IEnumerable<SurveyMediaFiles> Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            List<string> surveyIds = new List<string>();

            // A non-empty survey id limits the check to that survey; if the server does not return
            // it, the list stays empty and the result is an empty collection.
            if (!string.IsNullOrEmpty(parameters.SurveyId))
            {
                var surveyFromServer = this._cmdletInvoker.GetSurveyFromServer(parameters.SurveyId);
                if (surveyFromServer != null)
                {
                    surveyIds.Add(surveyFromServer.SurveyId);
                }
            }
            else
            {
                // With no survey id every survey known to the server is checked.
                surveyIds.AddRange(this._cmdletInvoker.GetSurveysFromServer().Select(s => s.SurveyId));
            }

            List<SurveyMediaFiles> surveysMediaFilesList = new List<SurveyMediaFiles>();
            try
            {
                // The delegate runs once per survey, possibly in parallel, and each run appends to
                // the same shared list.
                Action<string> processDelegate = (surveyId) => this.ProcessDelegate(surveyId, surveysMediaFilesList);
                this._parallelHandler.Execute(surveyIds, processDelegate);
            }
            catch (Exception ex)
            {
                // When the parallel handler wraps a failure, the inner exception is rethrown with
                // its original stack so callers see the real cause.
                if (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }

                throw;
            }

            return surveysMediaFilesList;            
        }

        /// <summary>
        /// Determines and fills list with a collection of files that should be downloaded
        /// </summary>
        /// <param name="surveyId">The id of the survey</param>
        /// <param name="surveysMediaFilesList">Collection to fill</param>
        internal void ProcessDelegate(string surveyId, List<SurveyMediaFiles> surveysMediaFilesList)
        {
            // Server media minus what already exists locally, as used below.
            List<FileWithHash> mediaOnServer = this._cmdletInvoker.GetSurveyMedia(surveyId).ToList();
            var local = this._cmdletInvoker.GetLocalMedia(surveyId, this._pathProvider.SurveyImagesPath).ToList();
            var localDownloaded = this._cmdletInvoker.GetLocalMedia(surveyId, this._pathProvider.DownloadMediaFilesTempPath).ToList();

            // Filtering happens in two passes: first against the survey images folder, then the
            // remainder against the temporary download folder. For example, 10 server files with 6
            // in images and 2 in temp leave 2 to download.
            var mediaLeftToDownload = this._cmdletInvoker.GetMediaToDownload(mediaOnServer, this._pathProvider.SurveyImagesPath, local, surveyId).ToList();
            mediaLeftToDownload = this._cmdletInvoker.GetMediaToDownload(mediaLeftToDownload, this._pathProvider.DownloadMediaFilesTempPath, localDownloaded, surveyId).ToList();

            SurveyMediaFiles surveyMediaFiles = new SurveyMediaFiles
            {
                SurveyId = surveyId,
                MediaDownloadFiles =
                    new MediaDownloadFiles
                    {
                        MediaOnServer = mediaOnServer,
                        LocalSurveyMedia = local,
                        LocalMediaOnTempLocation = localDownloaded,
                        MediaToDownload = mediaLeftToDownload
                    }
            };
            // This Add may run concurrently with other surveys' calls, depending on the parallel
            // handler, so it is done under a lock on the list.
            lock (surveysMediaFilesList)
            {
                surveysMediaFilesList.Add(surveyMediaFiles);
            }
        }
    }
}

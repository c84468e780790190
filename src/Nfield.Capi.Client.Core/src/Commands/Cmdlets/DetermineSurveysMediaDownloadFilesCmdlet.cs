/*
 * Builds a download plan for survey media, one SurveyMediaFiles entry per survey. It records the
 * media on the server, the media already in the survey images folder, the media in the temporary
 * download folder, and the media still to fetch. A given survey id limits the work to that survey.
 * An empty id takes every survey the server returns. Surveys are handed to the parallel handler,
 * and each one adds its entry to a shared list under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Threading;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using CmdletParameters;

    [CmdletDefinition("DetermineSurveysMediaDownloadFiles")]
    internal class DetermineSurveysMediaDownloadFilesCmdlet : CmdletWithResultBaseAsync<IEnumerable<SurveyMediaFiles>, SurveyIdParameters>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IPathProvider _pathProvider;
        private readonly IParallelHandler _parallelHandler;
        public DetermineSurveysMediaDownloadFilesCmdlet(
            ICmdletInvoker cmdletInvoker,
            IPathProvider pathProvider,
            IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(parallelHandler, nameof(parallelHandler));

            _cmdletInvoker = cmdletInvoker;
            _pathProvider = pathProvider;
            _parallelHandler = parallelHandler;
        }

        protected override async Task<IEnumerable<SurveyMediaFiles>> ExecuteAsync(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // Holds only survey ids, which is all ProcessDelegateAsync needs.
            var surveysOnServer = new List<string>();
            // A null or empty SurveyId means every survey on the server.
            if (!string.IsNullOrEmpty(parameters.SurveyId))
            {
                var surveyOnServer = await _cmdletInvoker.GetSurveyFromServerAsync(parameters.SurveyId, CancellationToken).ConfigureAwait(false);
                // An id the server does not know yields an empty id list, so the cmdlet returns an
                // empty collection instead of failing.
                if (surveyOnServer != null)
                {
                    surveysOnServer.Add(surveyOnServer.SurveyId);
                }
            }
            else
            {
                surveysOnServer.AddRange((await _cmdletInvoker.GetSurveysFromServerAsync(CancellationToken).ConfigureAwait(false)).Select(s => s.SurveyId));
            }

            var surveysMediaFilesList = new List<SurveyMediaFiles>();
            try
            {
                // Each survey id is passed to ProcessDelegateAsync through the parallel handler,
                // with the same results list and cancellation token.
                await _parallelHandler.ExecuteAsync(
                    surveysOnServer,
                    async surveyId => await this.ProcessDelegateAsync(surveyId, surveysMediaFilesList).ConfigureAwait(false),
                    CancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // When the handler throws a wrapping exception, its inner exception is rethrown
                // through ExceptionDispatchInfo so that its original stack trace is kept. For an
                // AggregateException this is the first inner exception only. Exceptions with no
                // inner exception are rethrown unchanged.
                if (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }

                throw;
            }

            return surveysMediaFilesList;
        }

        /// <summary>
        /// Collects the server list and both local listings for one survey, then narrows the server
        /// list to what must be downloaded.
        /// </summary>
        internal async Task ProcessDelegateAsync(string surveyId, List<SurveyMediaFiles> surveysMediaFilesList)
        {
            var mediaOnServer = (await _cmdletInvoker.GetSurveyMediaAsync(surveyId, CancellationToken).ConfigureAwait(false)).ToList();

            var localSurveyMedia = _cmdletInvoker.GetLocalMedia(surveyId, _pathProvider.SurveyImagesPath).ToList();
            var localMediaOnTempLocation = _cmdletInvoker.GetLocalMedia(surveyId, _pathProvider.DownloadMediaFilesTempPath).ToList();

            // The server media are first filtered against the survey images folder. Whatever
            // remains is then filtered again against the temporary download folder. Only media
            // that survive both GetMediaToDownload calls end up in MediaToDownload.
            var mediaToDownloadFromServer = _cmdletInvoker.GetMediaToDownload(mediaOnServer, _pathProvider.SurveyImagesPath, localSurveyMedia, surveyId).ToList();
            mediaToDownloadFromServer = _cmdletInvoker.GetMediaToDownload(mediaToDownloadFromServer, _pathProvider.DownloadMediaFilesTempPath, localMediaOnTempLocation, surveyId).ToList();

            // All the intermediate lists are kept in the result along with the final one, so
            // callers get every listing from a single call.
            var surveyData = new SurveyMediaFiles
                             {
                                 SurveyId = surveyId,
                                 MediaDownloadFiles = new MediaDownloadFiles
                                                      {
                                                          MediaOnServer = mediaOnServer,
                                                          LocalSurveyMedia = localSurveyMedia,
                                                          LocalMediaOnTempLocation = localMediaOnTempLocation,
                                                          MediaToDownload = mediaToDownloadFromServer
                                                      }
                             };

            // Several ProcessDelegateAsync calls can add to the same List<T> concurrently, and
            // List<T> is not thread-safe, so each Add is serialised on the list itself.
            lock (surveysMediaFilesList)
            {
                surveysMediaFilesList.Add(surveyData);
            }
        }
    }
}

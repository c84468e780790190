/*
 * Downloads a survey's work package and parses it into a JObject. An ApiException from the work
 * package client is logged and turned into a null result, so callers get null for a survey whose
 * work package cannot be fetched. Other exceptions are not caught.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CmdletParameters;
using System.IO;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Download the workPackage for the selected survey.
    /// </summary>
    [CmdletDefinition("DownloadWorkPackage")]
    internal class DownloadWorkPackageCmdlet : CmdletWithResultBaseAsync<JObject, SurveyIdParameters>
    {
        #region Private Members

        private readonly ILogger _log;
        private readonly IWorkPackageClient _workPackageClient;

        #endregion

        #region Ctor

        public DownloadWorkPackageCmdlet(ILogger log, IWorkPackageClient workPackageClient)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(workPackageClient, "workPackageClient");

            this._log = log.ForContext(this.GetType());
            this._workPackageClient = workPackageClient;
        }

        #endregion

        #region Methods

        protected override async Task<JObject> ExecuteAsync(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var surveyId = parameters.SurveyId;

            // Stays null only on the early return below; otherwise it is replaced by the parsed
            // object.
            JObject obj = null;

            this._log.WithCustomProperty("surveyId", surveyId).Information("Download workPackage for survey");
            var workPackage = await GetWorkPackage(surveyId).ConfigureAwait(false);

            if (workPackage == null)
            {
                // Null here is the failure signal from GetWorkPackage, not an empty work package.
                return null;
            }

            // The JSON is parsed straight from the stream instead of first being read into a
            // string. Under Newtonsoft's default settings, disposing the JsonTextReader also
            // closes the StreamReader.
            using (var textReader = new JsonTextReader(new StreamReader(workPackage.Stream)))
            {
                obj = JObject.Load(textReader);
            }

            return obj;
        }

        private async Task<FileResponse> GetWorkPackage(string surveyId)
        {
            FileResponse workPackage;

            try
            {
                workPackage = await _workPackageClient.GetAsync(surveyId, CancellationToken).ConfigureAwait(false);
            }
            catch (ApiException exception)
            {
                // Logging the exception keeps the failure details, since the caller only ever sees
                // null.
                _log.Error(exception, "Exception thrown from method GetWorkPackage.");
                return null;
            }

            return workPackage;
        }

        #endregion
    }
}

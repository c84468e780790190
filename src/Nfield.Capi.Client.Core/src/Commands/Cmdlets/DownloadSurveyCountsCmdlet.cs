/*
 * Refreshes the stored work package of a survey that already exists locally. The survey is loaded
 * from the repository and its work package is downloaded as a JSON object. The "quota" part is
 * stored as compact JSON and the "description" part as a string, and then the survey is saved.
 * When no work package comes back the result is false and the survey is not changed.
 */
using System;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using CmdletParameters;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [CmdletDefinition("DownloadSurveyCounts")]
    internal class DownloadSurveyCountsCmdlet : CmdletWithResultBaseAsync<bool, SurveyIdParameters>
    {
        private readonly ILogger _log;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISurveysRepository _surveysRepository;

        public DownloadSurveyCountsCmdlet(
            ILogger log,
            ICmdletInvoker cmdletInvoker,
            ISurveysRepository surveysRepository)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(surveysRepository, nameof(surveysRepository));

            _log = log.ForContext(GetType());
            _cmdletInvoker = cmdletInvoker;
            _surveysRepository = surveysRepository;
        }

        protected override async Task<bool> ExecuteAsync(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            _log.WithCustomProperty("SurveyId", parameters.SurveyId).Information("Started downloading counts");
            Survey survey = _surveysRepository.FindSurvey(parameters.SurveyId);

            // The id comes from the stored survey record rather than directly from the parameters.
            JObject workPackage = await _cmdletInvoker.DownloadWorkPackageAsync(survey.SurveyId, CancellationToken).ConfigureAwait(false);
            if (workPackage == null)
            {
                return false;
            }

            // Formatting.None writes the quota as single-line JSON. A package with no "quota" key
            // sets WorkPackage to null.
            survey.WorkPackage = workPackage["quota"]?.ToString(Formatting.None);
            // A missing description is stored as an empty string rather than null.
            survey.WorkPackageDescription = workPackage["description"] != null ? (string)workPackage["description"] : "";
            _surveysRepository.UpdateSurvey(survey);

            return true;
        }
    }
}

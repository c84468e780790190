/*
 * Refreshes the quota and description stored for one local survey from its downloaded work
 * package. It looks up the survey in the repository, asks the cmdlet invoker for the work package
 * by that survey's id, and copies two fields onto the survey before saving it. It returns false
 * without changing anything when no work package comes back.
 */
using TordeRia.Logging;
using Serilog;
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DownloadSurveyCounts")]
	internal class DownloadSurveyCountsCmdlet : CmdletWithResultBase<bool, SurveyIdParameters>
	{
		private readonly ICmdletInvoker _cmdletInvoker;
		private readonly ILogger _log;
		private readonly ISurveysRepository _surveysRepository;

		public DownloadSurveyCountsCmdlet(ILogger log, ICmdletInvoker cmdletInvoker, ISurveysRepository surveysRepository)
		{
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			Ensure.ArgumentNotNull(surveysRepository, "surveyRepository");

			_log = log.ForContext(GetType());
			_cmdletInvoker = cmdletInvoker;
			_surveysRepository = surveysRepository;
		}

		protected override bool Execute(SurveyIdParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			_log.WithCustomProperty("SurveyId", parameters.SurveyId).Verbose("Started downloading counts");

			// The survey's own SurveyId, not the parameter, is what the download uses.
			var survey = _surveysRepository.FindSurvey(parameters.SurveyId);
			var workpackage = _cmdletInvoker.DownloadWorkPackage(survey.SurveyId);

			// The survey is left untouched and not saved when there is no work package.
			if (workpackage == null)
				return false;

			// The "quota" token is stored as compact single-line JSON. When the token is absent,
			// the null-conditional sets WorkPackage to null.
			survey.WorkPackage = workpackage["quota"]?.ToString(Newtonsoft.Json.Formatting.None);
			// A missing description becomes an empty string rather than null.
			survey.WorkPackageDescription = workpackage["description"] != null ? (string)workpackage["description"] : "";

			_surveysRepository.UpdateSurvey(survey);
			return true;
		}
	}
}

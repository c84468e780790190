/*
 * Reads the survey's live package ETag setting and records it as a nullable number with the
 * interview results for the same survey. The settings for the survey id are searched for the one
 * named by SurveyPackageLiveETagSetting. Its text value is converted to a long, and null is stored
 * when no such setting exists.
 */
using System;
using System.Globalization;
using System.Linq;

using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;

using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("StoreSurveyETag")]
	internal sealed class StoreSurveyETagCmdlet : CmdletBase<SurveyIdParameters>
	{
		private readonly ISurveysRepository _surveysRepository;
		private readonly IInterviewResultsRepository _interviewResultsRepository;

		public StoreSurveyETagCmdlet(ISurveysRepository surveysRepository, IInterviewResultsRepository interviewResultsRepository)
		{
			Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
			Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");

			_surveysRepository = surveysRepository;
			_interviewResultsRepository = interviewResultsRepository;
		}

		protected override void Execute(SurveyIdParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");
			// SingleOrDefault yields null when no setting has the name, and throws when two or
			// more do.
			SurveySetting surveySetting = _surveysRepository
				.GetSurveySettings(parameters.SurveyId)
				.SingleOrDefault(s => s.Setting == SurveySettingDefinition.SurveyPackageLiveETagSetting.Name);
			// The conversion uses the invariant culture, so the text "42" gives 42 on any device
			// locale. A non-numeric value throws before anything is stored.
			long? surveyETag = surveySetting == null
				? null
				: (long?)Convert.ToInt64(surveySetting.Value, CultureInfo.InvariantCulture);
			_interviewResultsRepository.StoreSurveyETag(parameters.SurveyId, surveyETag);
		}
	}
}

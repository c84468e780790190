/*
 * Fetches a single survey from the server by id and converts the response into a SurveyInfo. A
 * null response becomes an empty SurveyInfo rather than null.
 */
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.CmdletParameters;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetSurvey")]
	internal sealed class GetSurveyCmdlet : CmdletWithResultBaseAsync<SurveyInfo, SurveyIdParameters>
	{
		private readonly ISurveysClient _surveysClient;

		public GetSurveyCmdlet(ISurveysClient surveysClient)
		{
			Ensure.ArgumentNotNull(surveysClient, "surveysClient");
			_surveysClient = surveysClient;
		}

		protected override async Task<SurveyInfo> ExecuteAsync(SurveyIdParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");
			// The cmdlet's CancellationToken flows into the server call.
			var result = await _surveysClient.GetAsync(parameters.SurveyId, CancellationToken).ConfigureAwait(false);
			return MapToSurveyInfo(result);
		}

		/// <summary>
		/// The instructions PDF hash from the server is copied into InterviewerInstructionsMD5. A
		/// null model yields a SurveyInfo with default property values, so callers never receive
		/// null from this cmdlet.
		/// </summary>
		private static SurveyInfo MapToSurveyInfo(SurveyDataModel surveyDataModel)
		{
			return surveyDataModel != null
				? new SurveyInfo
				{
					SurveyId = surveyDataModel.SurveyId,
					DomainId = surveyDataModel.DomainId,
					SurveyName = surveyDataModel.SurveyName,
					QuickCodeMD5 = surveyDataModel.QuickCodeMD5,
					QuickCodeSize = surveyDataModel.QuickCodeSize,
					InterviewerInstructionsMD5 = surveyDataModel.InstructionsPdfMD5,
					InterviewerInstructionsSize = surveyDataModel.InterviewerInstructionsSize
				}
				: new SurveyInfo();
		}
	}
}

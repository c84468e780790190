/*
 * Removes every local trace of a survey and can tell the server it is no longer active.
 * ExecuteAsync clears data in a fixed sequence: survey files, response codes, sampling points,
 * sampling point images, captured media, settings, interview results and finally the survey
 * record. It then drops the current temporary interview data if that data belongs to this survey.
 * Only the image sync is awaited and honours the cancellation token; the other steps are
 * synchronous calls on injected repositories and writers. When NotifyService is set, it posts the
 * survey id with IsActive false to the "Assignments" resource.
 */
using Newtonsoft.Json.Linq;
using TordeRia;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.ClientData;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DeleteSurvey")]
	internal sealed class DeleteSurveyCmdlet : CmdletBaseAsync<DeleteSurveyParameters>
	{
		private readonly IInterviewWriter _interviewWriter;
		private readonly ISurveyWriter _surveyWriter;
		private readonly ISurveysRepository _surveysRepository;
		private readonly IInterviewResultsRepository _interviewResultsRepository;
		private readonly IClientSession _clientSession;
		private readonly ISurveyResponseCodesRepository _surveyResponseCodesRepository;
		private readonly ISamplingPointsRepository _samplingPointsRepository;
		private readonly ISurveySettingsRepository _surveySettingsRepository;
		private readonly ICmdletInvoker _cmdletInvoker;

		public DeleteSurveyCmdlet(
			IInterviewWriter interviewWriter, 
            ISurveyWriter surveyWriter, 
            ISurveysRepository surveysRepository, 
			IInterviewResultsRepository interviewResultsRepository, 
            IClientSessionProvider clientSessionProvider,
			ISurveyResponseCodesRepository surveyResponseCodesRepository, 
			ISamplingPointsRepository samplingPointsRepository, 
            ISurveySettingsRepository surveySettingsRepository, 
            ICmdletInvoker cmdletInvoker)
		{
			Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
			Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");
			Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
			Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
			Ensure.ArgumentNotNull(surveyResponseCodesRepository, "surveyResponseCodesRepository");
			Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
			Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");

			_interviewWriter = interviewWriter;
			_surveyResponseCodesRepository = surveyResponseCodesRepository;
			_samplingPointsRepository = samplingPointsRepository;
			_surveySettingsRepository = surveySettingsRepository;
			_surveyWriter = surveyWriter;
			_surveysRepository = surveysRepository;
			_interviewResultsRepository = interviewResultsRepository;
			_clientSession = clientSessionProvider.CurrentSession;
			_cmdletInvoker = cmdletInvoker;
		}

		/// <summary>
		/// A failure in any step stops the sequence, so data handled by later steps stays in place.
		/// </summary>
		protected override async Task ExecuteAsync(DeleteSurveyParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var surveyId = parameters.SurveyId;
			var notifyService = parameters.NotifyService;

			_surveyWriter.DeleteSurveyFiles(surveyId);
			_surveyResponseCodesRepository.DeleteSurveyResponseCodes(surveyId);
			_samplingPointsRepository.DeleteSamplingPointsForSurvey(surveyId);
			// Syncs images against an empty set of sampling points, which reuses the sync path to
			// clear the survey's images. ConfigureAwait(false) means the remaining steps may run
			// off the caller's synchronization context.
			await _cmdletInvoker.SyncSamplingPointImagesAsync(surveyId, Enumerable.Empty<SamplingPoint>(), CancellationToken).ConfigureAwait(false);
			_cmdletInvoker.DeleteCapturedMediaForSurvey(surveyId);
			_surveySettingsRepository.DeleteSettingsForSurvey(surveyId);
			_interviewResultsRepository.DeleteResultsForSurvey(surveyId, false);
			_surveysRepository.DeleteSurvey(surveyId);

			// Checked after the stores are cleared, and only data for this survey is deleted, so
			// an interview in progress on another survey is kept.
			var tempData = _interviewWriter.GetInterviewTempData();
			if (tempData != null && tempData.SurveyId == surveyId)
				_interviewWriter.DeleteCurrentInterviewerTempInterviewData();

			if (notifyService)
			{
				var obj = new JObject()
					{
						{"SurveyId", surveyId},
						{"IsActive", false}
					};
				// Built as a JObject so the body carries exactly the two properties SurveyId and
				// IsActive.
				_clientSession.PostAsJson<object>("Assignments", obj, false);
			}
		}
	}
}

/*
 * Brings a survey's local sampling points in line with the server's list. Points only stored
 * locally are deleted first. Server points not stored yet are added, and points on both sides are
 * updated, each stamped with the current interviewer id and the survey id. For an address survey,
 * each added or updated point gets an address sync through the cmdlet invoker. The whole server
 * list is then passed on to the image sync.
 */
using System.Globalization;
using System.Linq;

using TordeRia;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("SyncSamplingPoints")]
	internal sealed class SyncSamplingPointsCmdlet : CmdletBase<SurveyParameters>
	{
		private readonly IClientSession _clientSession;

		private readonly ISamplingPointsRepository _samplingPointsRepository;

		private readonly ICmdletInvoker _cmdletInvoker;

		public SyncSamplingPointsCmdlet(IClientSessionProvider clientSessionProvider, ISamplingPointsRepository samplingPointsRepository, ICmdletInvoker cmdletInvoker)
		{
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
			Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");

			_clientSession = clientSessionProvider.CurrentSession;
			_samplingPointsRepository = samplingPointsRepository;
			_cmdletInvoker = cmdletInvoker;
		}

		protected override void Execute(SurveyParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");
			var survey = parameters.Survey;
			var requestArguments = string.Format(CultureInfo.InvariantCulture, "SamplingPoints/{0}", survey.SurveyId);
			
			// ToList makes the response be read once and reused by the three set operations below.
			var serverSamplingPoints = _clientSession.DownloadData<System.Collections.Generic.IEnumerable<SamplingPoint>>(requestArguments).ToList();
			
			var localSamplingPointIds = _samplingPointsRepository.GetSamplingPoints(survey.SurveyId).Select(s => s.SamplingPointId).ToList();

			// First delete sampling points that aren't on the server, so this survey will never contain a Sampling Point no longer
			// available.
			var samplingPointsToRemove = localSamplingPointIds.Except(serverSamplingPoints.Select(s => s.SamplingPointId));
			foreach (var samplingPointId in samplingPointsToRemove)
			{
				_samplingPointsRepository.DeleteSamplingPoint(samplingPointId, survey.SurveyId);
			}
			
			// Except yields distinct ids, so if the server lists an id twice, the Single below
			// throws.
			var samplingPointsToAdd = serverSamplingPoints.Select(s => s.SamplingPointId).Except(localSamplingPointIds);
			foreach (var samplingPointId in samplingPointsToAdd)
			{
				var samplingPoint = serverSamplingPoints.Single(s => s.SamplingPointId == samplingPointId);
				
				// The server data has the interviewer and survey ids overwritten before storing,
				// the same as for updates below.
				samplingPoint.InterviewerId = CurrentUser.Current.InterviewerId;
				samplingPoint.SurveyId = survey.SurveyId;
				
				_samplingPointsRepository.StoreSamplingPoint(samplingPoint);
				
				if (survey.IsAddressesSurvey())
				{
					_cmdletInvoker.SyncSamplingPointAddresses(survey.SurveyId, samplingPointId);
				}
			}
			
			// Intersect picks ids present both locally and on the server; ids just added above
			// were not in the local list, so they are not updated again.
			var samplingPointsToUpdateIds = serverSamplingPoints.Select(s => s.SamplingPointId).Intersect(localSamplingPointIds);
			foreach (var samplingPointId in samplingPointsToUpdateIds)
			{
				var samplingPoint = serverSamplingPoints.Single(s => s.SamplingPointId == samplingPointId);
				
				samplingPoint.InterviewerId = CurrentUser.Current.InterviewerId;
				samplingPoint.SurveyId = survey.SurveyId;
				
				_samplingPointsRepository.UpdateSamplingPoint(samplingPoint);

				// Sync addresses if needed
				if (survey.IsAddressesSurvey())
				{
					_cmdletInvoker.SyncSamplingPointAddresses(survey.SurveyId, samplingPointId);
				}
			}

			// If the survey uses sampling point images sync them.
			_cmdletInvoker.SyncSamplingPointImages(survey.SurveyId, serverSamplingPoints);
		}
	}
}

/*
 * Downloads the sampling points of one survey from the server and uses them to refresh or remove a
 * single locally stored sampling point. Execute builds a relative "SamplingPoints/{surveyId}"
 * resource, downloads the list through the client session, and then either updates the matching
 * point or deletes it from the repository when the server list lacks it. False is returned only
 * when the server list is empty, and then the repository is left untouched.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ClientData;
    using CmdletParameters;
    using Communication;
    using Nfield.Capi.Client.Core.Repositories;
    using TordeRia;
    using TordeRia.Logging;
    using Serilog;

    [CmdletDefinition(CmdletNames.DownloadSamplingPointCounts)]
    internal class DownloadSamplingPointCountsCmdlet : CmdletWithResultBase<bool, DownloadSamplingPointCountsParameters>
    {
        private readonly IClientSession _clientSession;
        private readonly ILogger _log;
        private readonly ISamplingPointsRepository _samplingPointsRepository;

        public DownloadSamplingPointCountsCmdlet(IClientSessionProvider clientSessionProvider, ILogger log, ISamplingPointsRepository samplingPointsRepository)
        {
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");

            // The session is read once here, so every later Execute uses the session that was
            // current when this cmdlet was built.
            _clientSession = clientSessionProvider.CurrentSession;
            _log = log.ForContext(GetType());
            _samplingPointsRepository = samplingPointsRepository;
        }

        protected override bool Execute(DownloadSamplingPointCountsParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            _log.WithCustomProperty("SurveyId", parameters.SurveyId).Verbose("Started downloading sampling point counts");

            // Invariant culture keeps the resource text the same on every device locale; survey id
            // "S1" gives "SamplingPoints/S1".
            var url = string.Format(CultureInfo.InvariantCulture, "SamplingPoints/{0}", parameters.SurveyId);

            var samplingPoints = _clientSession.DownloadData<IEnumerable<SamplingPoint>>(url).ToList();
            // An empty server list stops here, so the local point is neither deleted nor updated.
            if (samplingPoints.Count == 0)
            {
                return false;
            }

            // Only the first point with a matching id is used.
            var samplingPointToUpdate = samplingPoints.FirstOrDefault(sp => sp.SamplingPointId == parameters.SamplingPointId);
            if (samplingPointToUpdate == null)
            {
                // A point missing from a non-empty server list is removed locally.
                _samplingPointsRepository.DeleteSamplingPoint(parameters.SamplingPointId, parameters.SurveyId);
            }
            else
            {
                // The downloaded point is stamped with the current user's interviewer id and the
                // requested survey id, overwriting what the server sent, before it is saved.
                samplingPointToUpdate.InterviewerId = CurrentUser.Current.InterviewerId;
                samplingPointToUpdate.SurveyId = parameters.SurveyId;

                _samplingPointsRepository.UpdateSamplingPoint(samplingPointToUpdate);
            }

            return true;
        }
    }
}

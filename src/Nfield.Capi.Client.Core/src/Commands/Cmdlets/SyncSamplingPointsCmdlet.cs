/*
 * Reconciles the locally stored sampling points of a survey with the server's list, which is
 * fetched as JSON. Local points absent on the server are deleted first. Server points not yet
 * stored locally are inserted. Points present on both sides are overwritten with the server
 * version. Before storing, each inserted or updated point is stamped with the current interviewer
 * id and the survey id. For address surveys, addresses are synced per inserted or updated point.
 * Finally, image sync runs with the full server list, including points without images, which that
 * step filters itself.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using ClientData;
    using CmdletParameters;
    using Extensions;
    using TordeRia;
    using TordeRia.Json;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;
    using Repositories;

    [CmdletDefinition("SyncSamplingPoints")]
    internal sealed class SyncSamplingPointsCmdlet : CmdletBaseAsync<SurveyParameters>
    {
        private readonly ISamplingPointsClient _samplingPointsClient;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IJsonConverter _jsonConverter;
        private readonly ICurrentUser _currentUser;

        public SyncSamplingPointsCmdlet(
            ISamplingPointsClient samplingPointsClient,
            ISamplingPointsRepository samplingPointsRepository,
            ICmdletInvoker cmdletInvoker,
            IJsonConverter jsonConverter,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(samplingPointsClient, "samplingPointsClient");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _samplingPointsClient = samplingPointsClient;
            _samplingPointsRepository = samplingPointsRepository;
            _cmdletInvoker = cmdletInvoker;
            _jsonConverter = jsonConverter;
            _currentUser = currentUser;
        }

        protected override async Task ExecuteAsync(SurveyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var survey = parameters.Survey;
            var samplingPointsOnServer = await this.GetSamplingPoints(survey).ConfigureAwait(false);
            // Materialised before any repository change, so the delete, add and update sets are
            // all computed against the pre-sync local state.
            var samplingPointIdsOnClient = _samplingPointsRepository.GetSamplingPoints(survey.SurveyId).Select(s => s.SamplingPointId).ToList();

            // Delete feature
            foreach (var samplingPointId in samplingPointIdsOnClient.Except(samplingPointsOnServer.Select(s => s.SamplingPointId)))
            {
                // Runs before inserts and updates, so an id is never both deleted and re-added in
                // one pass.
                _samplingPointsRepository.DeleteSamplingPoint(samplingPointId, survey.SurveyId);
            }

            // Create feature
            var samplingPointIdsToAdd = samplingPointsOnServer
                .Select(s => s.SamplingPointId)
                .Except(samplingPointIdsOnClient);

            foreach (var samplingPointId in samplingPointIdsToAdd)
            {
                // Single requires exactly one server entry per id. If the server data contains a
                // duplicated id, this throws, and it does so after earlier points may already have
                // been stored.
                var samplingPointToInsert = samplingPointsOnServer.Single(s => s.SamplingPointId == samplingPointId);
                // The server object itself is mutated. The same instances are later passed on to
                // image sync.
                samplingPointToInsert.InterviewerId = _currentUser.InterviewerId;
                samplingPointToInsert.SurveyId = survey.SurveyId;

                _samplingPointsRepository.StoreSamplingPoint(samplingPointToInsert);

                if (survey.IsAddressesSurvey())
                {
                    await this._cmdletInvoker.SyncSamplingPointAddressesAsync(survey.SurveyId, samplingPointId, this.CancellationToken).ConfigureAwait(false);
                }
            }

            // Update feature
            var samplingPointIdsToUpdate = samplingPointsOnServer
                .Select(s => s.SamplingPointId)
                .Intersect(samplingPointIdsOnClient);

            // Intersect yields ids present both on the server and in the local snapshot, so points
            // inserted above are not updated again.
            foreach (var samplingPointId in samplingPointIdsToUpdate)
            {
                var samplingPointToUpdate = samplingPointsOnServer.Single(s => s.SamplingPointId == samplingPointId);
                samplingPointToUpdate.InterviewerId = _currentUser.InterviewerId;
                samplingPointToUpdate.SurveyId = survey.SurveyId;
                _samplingPointsRepository.UpdateSamplingPoint(samplingPointToUpdate); 

                if (survey.IsAddressesSurvey())
                {
                    // sync always, because we don't know which assignments could have changed this time
                    await this._cmdletInvoker.SyncSamplingPointAddressesAsync(survey.SurveyId, samplingPointId, this.CancellationToken).ConfigureAwait(false);
                }
            }

            // sync sampling point images.
            await this._cmdletInvoker.SyncSamplingPointImagesAsync(survey.SurveyId, samplingPointsOnServer, this.CancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the entire response body into a string before deserialising it as a JSON array of
        /// sampling points. The response stream and reader are disposed on return, but the parsed
        /// result does not depend on them.
        /// </summary>
        private async Task<IEnumerable<SamplingPoint>> GetSamplingPoints(Survey survey)
        {
            using (var samplingPointsFileResponse = await _samplingPointsClient.GetAsync(survey.SurveyId, CancellationToken).ConfigureAwait(false))
            using (var reader = new StreamReader(samplingPointsFileResponse.Stream))
            {
                var content = await reader.ReadToEndAsync().ConfigureAwait(false);
                var samplingPointSet = _jsonConverter.DeserializeObject<IEnumerable<SamplingPoint>>(content);
                return samplingPointSet;
            }
        }
    }
}

/*
 * Supplies the quota tree for an interview by reading the pending quota tree JSON that the current
 * interview repository holds for the given sample record and deserializing it into a quota level.
 * If no tree is pending, a default level is built instead.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System.Collections.Generic;

    using Repositories;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Json;
    using TordeRia.Nfield.Quota;

    [Binding(typeof(IQuotaLoader))]
    public class CapiQuotaLoader : IQuotaLoader
    {
        private readonly ICurrentInterviewRepository _currentInterviewRepository;

        private readonly IJsonConverter _jsonConverter;

        public CapiQuotaLoader(ICurrentInterviewRepository currentInterviewRepository, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            this._currentInterviewRepository = currentInterviewRepository;
            this._jsonConverter = jsonConverter;
        }

        public IQuotaLevel Load(string surveyId, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            Unused.Parameter(surveyId);
            // The lookup is keyed only by the sample record, so the survey id plays no part in
            // which tree is returned.
            string tree = this._currentInterviewRepository.GetPendingQuotaTree(sampleRecord);
            if (tree == null)
            {
                // A null tree gives a freshly built level constructed with true rather than null,
                // so callers always receive an object.
                return new QuotaLevel(true);
            }

            return this._jsonConverter.DeserializeObject<QuotaLevel>(tree);
        }
    }
}

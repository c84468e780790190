/*
 * Supplies the quota tree for the interview in progress by reading it from the current-interview
 * repository instead of asking a server. When a pending tree is stored, its JSON text is
 * deserialized into a QuotaLevel. When none is stored, a default QuotaLevel is built with the
 * constructor flag set to true.
 */
using System.Collections.Generic;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.Quota;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IQuotaLoader))]
    public class CapiQuotaLoader : IQuotaLoader
    {
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IJsonConverter _jsonConverter;

        public CapiQuotaLoader(ICurrentInterviewRepository currentInterviewRepository, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            
            _currentInterviewRepository = currentInterviewRepository;
            _jsonConverter = jsonConverter;
        }

        public IQuotaLevel Load(string surveyId, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            // The survey id plays no part in the lookup, because the pending tree is found from
            // the sample record alone.
            Unused.Parameter(surveyId);

            var pendingQuotaTree = _currentInterviewRepository.GetPendingQuotaTree(sampleRecord);
            // A null tree means nothing is stored for this record, so the loader returns a fresh
            // level and never hands null to the JSON converter.
            if (pendingQuotaTree == null)
            {
                return new QuotaLevel(true);
            }
            return _jsonConverter.DeserializeObject<QuotaLevel>(pendingQuotaTree);
        }
    }
}

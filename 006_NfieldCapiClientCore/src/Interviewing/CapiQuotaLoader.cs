/*
 * Supplies the interview engine with quota data for a sample record by asking the
 * current-interview repository for the pending quota tree as a JSON string and parsing it.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System.Collections.Generic;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine;
    using Newtonsoft.Json.Linq;
    using Repositories;

    [Binding(typeof(IQuotaLoader))]
    public class CapiQuotaLoader : IQuotaLoader
    {
        private readonly ICurrentInterviewRepository _currentInterviewRepository;

        public CapiQuotaLoader(ICurrentInterviewRepository currentInterviewRepository) 
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            this._currentInterviewRepository = currentInterviewRepository;
        }

        public JToken Load(IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            // JObject.Parse throws a JsonReaderException if the returned text is not a JSON
            // object.
            return JObject.Parse(_currentInterviewRepository.GetPendingQuotaTree(sampleRecord));
        }
    }
}

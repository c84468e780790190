/*
 * Loads a survey's quota level for a sample record of key-value pairs.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Quota;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface IQuotaLoader
    {
        IQuotaLevel Load(string surveyId, IEnumerable<KeyValuePair<string, string>> sampleRecord);
    }
}

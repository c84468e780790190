/*
 * Loads an IQuotaLevel for a survey from a sample record of string key-value pairs.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TordeRia.Nfield.Quota;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface IQuotaLoader
    {
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IQuotaLevel Load( string surveyId, IEnumerable<KeyValuePair<string, string>> sampleRecord );
    }
}

/*
 * Declares one method that takes a sample record's key/value pairs and a starting quota level,
 * returns an IQuotaLevel, and accepts a callback for the located level.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.Quota
{
    public interface IQuotaTraverser
    {
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IQuotaLevel GetTraversedQuotaLevel(
            IEnumerable<KeyValuePair<string, string>> extendedSampleRecord,
            IQuotaLevel quota,
            System.Action<IQuotaLevel> actionOverTheLocatedLevel);
    }
}

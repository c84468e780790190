/*
 * Contract for quota work on Json.NET tokens. One member extracts variables as string pairs from a
 * quota and its selected levels. The other derives a valid level selection string from an initial
 * selection and variables of that same shape.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IInterviewQuotaProcessor
    {
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IEnumerable<KeyValuePair<string, string>> ExtractVariables(JToken quota, JArray selectedLevels);
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        string DetermineValidSelectedLevels(JToken quota, JArray initialSelection, IEnumerable<KeyValuePair<string, string>> variables);
    }
}

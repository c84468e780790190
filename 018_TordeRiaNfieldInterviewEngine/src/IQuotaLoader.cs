using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Interface that enables implementors to respond to load quota requests in the interview
    /// </summary>
    public interface IQuotaLoader
    {
        /// <summary>
        /// Called by the interview when <see cref="ISurveyScript.LoadQuotas"/> has been called from the quick code.
        /// Reads the quota from the stored source and returns the result as a JSON array.
        /// </summary>
        /// <param name="sampleRecord">A collection of name/value pairs with the respondent details.</param>
        /// <returns>A JToken representation of the quota.</returns>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        JToken Load(IEnumerable<KeyValuePair<string, string>> sampleRecord);
    }
}

/*
 * Answers whether a sample record, given as key-value pairs, overshoots quota for a survey.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface ICapiQuotaOvershootCalculator
    {
        bool HasOvershoot(string surveyId, IEnumerable<KeyValuePair<string, string>> sampleRecord);
    }
}

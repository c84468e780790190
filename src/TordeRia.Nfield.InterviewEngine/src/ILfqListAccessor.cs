/*
 * Fetches a list result for a variable name, given the interview context and sample name-value
 * pairs.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ILfqListAccessor
    {
        Task<LfqListResult> GetListAsync(IInterviewContext interviewContext, string variableName, IEnumerable<KeyValuePair<string, string>> sampleVariableValues, CancellationToken cancellationToken);
    }
}

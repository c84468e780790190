/*
 * Answers every engine list request with an empty set of levels, whatever the variable name,
 * sample values or context, as an already completed task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;
using Serilog;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(ILfqListAccessor), Behavior = BindingBehavior.Singleton)]
    internal class LfqListAccessor : ILfqListAccessor
    {
        public Task<LfqListResult> GetListAsync(IInterviewContext interviewContext, string variableName, IEnumerable<KeyValuePair<string, string>> sampleVariableValues, System.Threading.CancellationToken cancellationToken)
        {
            return Task.FromResult(new LfqListResult { Levels = Enumerable.Empty<string>() });
        }
    }
}

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;

namespace Nfield.Capi.Client.Core.Interviewing
{
    /// <summary>
    /// The engine's stratification check, answered by the device's quota calculation for the
    /// interview's survey. The device gives no rejection reason.
    /// </summary>
    [Binding(typeof(IQuotaOvershootCalculator), Behavior = BindingBehavior.Singleton)]
    internal class InterviewQuotaOvershootCalculator : IQuotaOvershootCalculator
    {
        private readonly ICapiQuotaOvershootCalculator _capiQuotaOvershootCalculator;

        public InterviewQuotaOvershootCalculator(ICapiQuotaOvershootCalculator capiQuotaOvershootCalculator)
        {
            // A null calculator fails when this singleton is built, not on the first check.
            Ensure.ArgumentNotNull(capiQuotaOvershootCalculator, nameof(capiQuotaOvershootCalculator));
            _capiQuotaOvershootCalculator = capiQuotaOvershootCalculator;
        }

        public Task<(bool hasOvershoot, string overshootMessage)> HasOvershootAsync(IInterviewContext interviewContext, IEnumerable<KeyValuePair<string, string>> sampleRecord, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(interviewContext, nameof(interviewContext));
            // The check runs on the calling thread, so the task returned below has already
            // completed.
            var hasOvershoot = _capiQuotaOvershootCalculator.HasOvershoot(interviewContext.SurveyId, sampleRecord);
            // The message is always null, so callers get only the flag.
            return Task.FromResult<(bool, string)>((hasOvershoot, null));
        }
    }
}

/*
 * Checks a sample record for the interview and returns a tuple: whether there is an overshoot, and
 * a message.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IQuotaOvershootCalculator
    {
        Task<(bool hasOvershoot, string overshootMessage)> HasOvershootAsync(IInterviewContext interviewContext, IEnumerable<KeyValuePair<string, string>> sampleRecord, CancellationToken cancellationToken);
    }
}

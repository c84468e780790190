/*
 * Satisfies the engine's IInterviewingMetrics and IInterviewingMetricsLimits contracts without
 * collecting anything. Each Record method returns an already completed task and keeps none of its
 * arguments. Every limit property returns int.MaxValue or long.MaxValue, so no measured int or
 * long value can be larger than a log, warn or kill threshold. Limits returns the same instance,
 * so the metrics and their limits come from this one singleton.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;

namespace Nfield.Capi.Client.Core.Interviewing
{
    /// <summary>
    /// Only IInterviewingMetrics is named in the Binding; callers get the limits through the Limits
    /// property, which returns this instance.
    /// </summary>
    [Binding(typeof(IInterviewingMetrics), Behavior = BindingBehavior.Singleton)]
    internal class InterviewingMetrics : IInterviewingMetrics, IInterviewingMetricsLimits
    {
        /// <inheritdoc/>
        public Task RecordBlockExecutionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken)
        {
            // The interview context, count and time are discarded, and nothing is stored between
            // calls, so the object holds no state to share between interviews.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task RecordExpensiveBlockExecutionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken)
        {
            // Expensive block counts are dropped the same way, and with the expensive thresholds
            // at int.MaxValue no count could exceed them anyway.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task RecordDeserializationSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken)
        {
            // Deserialization size and timing are not kept, and callers receive a completed task,
            // so awaiting it never waits.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task RecordStateRetrievalTimeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken)
        {
            // Although the method name speaks of time, both the size and time arguments are
            // dropped here.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task RecordExpressionInstructionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken)
        {
            // Expression instruction counts are ignored, and the matching limits are int.MaxValue.
            return Task.CompletedTask;
        }
        
        /// <inheritdoc/>
        public Task RecordInterviewStateSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken)
        {
            // The interview state size and its timing are not kept, and none of these methods has
            // an exception path.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task RecordSerializationSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken)
        {
            // Serialization size is dropped like deserialization size above.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task RecordSurveyMemorySizeAsync(IInterviewContext interviewContext, long size, CancellationToken cancellationToken)
        {
            // This is the only Record method that takes a long size and no time, matching the long
            // SurveyMemorySize limits below.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public IInterviewingMetricsLimits Limits => this;

        /// <inheritdoc/>
        public int BlockExecutionCountLog => int.MaxValue;

        /// <inheritdoc/>
        public int BlockExecutionCountKill => int.MaxValue;

        /// <inheritdoc/>
        public int BlockExecutionCountWarn => int.MaxValue;

        /// <inheritdoc/>
        public int ExpensiveBlockExecutionCountLog => int.MaxValue;

        /// <inheritdoc/>
        public int ExpensiveBlockExecutionCountKill => int.MaxValue;

        /// <inheritdoc/>
        public int ExpensiveBlockExecutionCountWarn => int.MaxValue;

        /// <inheritdoc/>
        public int DeserializationSizeLog => int.MaxValue;

        /// <inheritdoc/>
        public int DeserializationSizeWarn => int.MaxValue;

        /// <inheritdoc/>
        public int DeserializationSizeKill => int.MaxValue;

        /// <inheritdoc/>
        public int ExpressionInstructionCountLog => int.MaxValue;

        /// <inheritdoc/>
        public int ExpressionInstructionCountKill => int.MaxValue;

        /// <inheritdoc/>
        public int ExpressionInstructionCountWarn => int.MaxValue;

        /// <inheritdoc/>
        public int InterviewStateSizeLog => int.MaxValue;

        /// <inheritdoc/>
        public int InterviewStateSizeKill => int.MaxValue;

        /// <inheritdoc/>
        public int InterviewStateSizeWarn => int.MaxValue;

        /// <inheritdoc/>
        public int SerializationSizeLog => int.MaxValue;

        /// <inheritdoc/>
        public int SerializationSizeWarn => int.MaxValue;

        /// <inheritdoc/>
        public int SerializationSizeKill => int.MaxValue;

        /// <inheritdoc/>
        public long SurveyMemorySizeLog => long.MaxValue;

        /// <inheritdoc/>
        public long SurveyMemorySizeKill => long.MaxValue;

        /// <inheritdoc/>
        public long SurveyMemorySizeWarn => long.MaxValue;

        /// <inheritdoc/>
        public int StateRetrievalTimeLog => int.MaxValue;

        /// <inheritdoc/>
        public int StateRetrievalTimeWarn => int.MaxValue;

        /// <inheritdoc/>
        public int StateRetrievalTimeKill => int.MaxValue;
    }
}

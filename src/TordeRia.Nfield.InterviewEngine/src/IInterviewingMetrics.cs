/*
 * Records interview metrics, each tagged with the interview context and the measured value. It
 * exposes Limits, which holds log, warn and kill thresholds for each metric. Most record calls
 * take an int value plus a long time, but survey memory size takes a long size and no time.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface IInterviewingMetrics
    {
        IInterviewingMetricsLimits Limits { get; }

        Task RecordBlockExecutionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken);
        Task RecordExpensiveBlockExecutionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken);
        Task RecordDeserializationSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken);
        Task RecordStateRetrievalTimeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken);
        Task RecordExpressionInstructionCountAsync(IInterviewContext interviewContext, int count, long time, CancellationToken cancellationToken);
        Task RecordInterviewStateSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken);
        Task RecordSerializationSizeAsync(IInterviewContext interviewContext, int size, long time, CancellationToken cancellationToken);
        /// <summary>
        /// Memory size is a long, matching the long SurveyMemorySize limits.
        /// </summary>
        Task RecordSurveyMemorySizeAsync(IInterviewContext interviewContext, long size, CancellationToken cancellationToken);
    }
}

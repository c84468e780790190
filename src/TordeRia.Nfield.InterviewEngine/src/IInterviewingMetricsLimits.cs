/*
 * Gives three thresholds, Log, Warn and Kill, for each metric that IInterviewingMetrics records.
 * Every set is an int except survey memory size, which is a long to match the long size passed to
 * RecordSurveyMemorySizeAsync.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// User configurable options for the collection of interviewing metrics.
    /// </summary>
    public interface IInterviewingMetricsLimits
    {
        /// <summary>
        /// The same three-level pattern repeats for every metric below, and nothing here enforces
        /// an order between the levels.
        /// </summary>
        int BlockExecutionCountLog { get; }
        int BlockExecutionCountWarn { get; }
        int BlockExecutionCountKill { get; }

        int ExpensiveBlockExecutionCountLog { get; }
        int ExpensiveBlockExecutionCountWarn { get; }
        int ExpensiveBlockExecutionCountKill { get; }

        int DeserializationSizeLog { get; }
        int DeserializationSizeWarn { get; }
        int DeserializationSizeKill { get; }

        int StateRetrievalTimeLog { get; }
        int StateRetrievalTimeWarn { get; }
        int StateRetrievalTimeKill { get; }
        
        int ExpressionInstructionCountLog { get; }
        int ExpressionInstructionCountWarn { get; }
        int ExpressionInstructionCountKill { get; }

        int InterviewStateSizeLog { get; }
        int InterviewStateSizeWarn { get; }
        int InterviewStateSizeKill { get; }

        int SerializationSizeLog { get; }
        int SerializationSizeWarn { get; }
        int SerializationSizeKill { get; }

        long SurveyMemorySizeLog { get; }
        long SurveyMemorySizeWarn { get; }
        long SurveyMemorySizeKill { get; }
    }
}

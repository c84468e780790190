/*
 * Counts expression evaluations and measures their elapsed time as an execution-context extension.
 * Callers add to the count and bracket timed work with StartTimer and StopTimer. The stopwatch
 * keeps adding time over every start/stop pair until ResetCount sets both the count and the time
 * back to zero.
 */
using System.Diagnostics;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    [Binding(typeof(IExpressionEvaluateCounter))]
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class ExpressionEvaluateCounter : ExecutionContextExtensionBase<IExpressionEvaluateCounter>, IExpressionEvaluateCounter
    {
        private readonly Stopwatch _stopwatch;

        public int Count { get; private set; }

        public long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;

        public ExpressionEvaluateCounter()
        {
            _stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Adds the given amount instead of one, so a caller can record a batch of evaluations in
        /// one call.
        /// </summary>
        public void IncrementCount(int countToIncrement)
        {
            Count += countToIncrement;
        }

        public void StartTimer()
        {
            _stopwatch.Start();
        }

        public void StopTimer()
        {
            _stopwatch.Stop();
        }

        public void ResetCount()
        {
            Count = 0;
            _stopwatch.Reset();
        }
    }
}

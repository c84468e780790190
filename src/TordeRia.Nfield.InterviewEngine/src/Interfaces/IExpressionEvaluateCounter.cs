/*
 * Declares a counter of expression evaluations that can be incremented by any amount and reset. It
 * also has a start and stop timer that reports elapsed milliseconds.
 */
namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    internal interface IExpressionEvaluateCounter
    {
        void IncrementCount(int countToIncrement);

        int Count { get; }

        void StartTimer();

        void StopTimer();

        long ElapsedMilliseconds { get; }

        void ResetCount();
    }
}

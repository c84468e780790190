/*
 * Exposes the nine counters that interview and survey code updates through
 * IPerformanceCounterWrapper; each of the three averaging counters is paired with a same-named
 * Base counter.
 */
namespace TordeRia.Nfield
{
    public interface IPerformanceCounterFactory
    {
        IPerformanceCounterWrapper AverageInterviewStartupCounter { get; }
        IPerformanceCounterWrapper AverageInterviewStartupCounterBase { get; }
        IPerformanceCounterWrapper AverageInterviewStoreDataTimeCounter { get; }
        IPerformanceCounterWrapper AverageInterviewStoreDataTimeCounterBase { get; }
        IPerformanceCounterWrapper AverageInterviewScreenRenderTimeCounter { get; }
        IPerformanceCounterWrapper AverageInterviewScreenRenderTimeCounterBase { get; }
        IPerformanceCounterWrapper InterviewsRunningCounter { get; }
        IPerformanceCounterWrapper InterviewsStartedCounter { get; }
        IPerformanceCounterWrapper SurveysLoadedCounter { get; }
    }
}

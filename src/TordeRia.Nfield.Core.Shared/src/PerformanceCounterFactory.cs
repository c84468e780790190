/*
 * Implements IPerformanceCounterFactory with one auto-property per interface counter, readable
 * from outside but settable only within the class. It registers itself through the Binding
 * attribute as the implementation of that interface.
 */
namespace TordeRia.Nfield 
{
    using System.Diagnostics.CodeAnalysis;
    using TordeRia.DependencyInjection;

    /// <summary>
    /// BindingBehavior.SingleInstance is the behaviour requested for this binding; because the
    /// class is internal, consumers reach it only through the interface.
    /// </summary>
    [Binding(typeof(IPerformanceCounterFactory), Behavior = BindingBehavior.SingleInstance)]
    internal class PerformanceCounterFactory : IPerformanceCounterFactory
    {
        /// <summary>
        /// CA1811 is the code-analysis rule on private code without callers; each private setter
        /// comes under it, and all nine properties carry the same suppression.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public IPerformanceCounterWrapper AverageInterviewStartupCounter { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public IPerformanceCounterWrapper AverageInterviewStartupCounterBase { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public IPerformanceCounterWrapper AverageInterviewStoreDataTimeCounter { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public IPerformanceCounterWrapper AverageInterviewStoreDataTimeCounterBase { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public IPerformanceCounterWrapper AverageInterviewScreenRenderTimeCounter { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public IPerformanceCounterWrapper AverageInterviewScreenRenderTimeCounterBase { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public IPerformanceCounterWrapper InterviewsRunningCounter { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public IPerformanceCounterWrapper InterviewsStartedCounter { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public IPerformanceCounterWrapper SurveysLoadedCounter { get; private set; }
    }
}

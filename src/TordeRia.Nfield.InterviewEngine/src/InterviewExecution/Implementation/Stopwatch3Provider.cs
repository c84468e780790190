/*
 * Exposes the stopwatch value kept in Stopwatch3State; history handling and NextItem come from
 * ItemWithHistoryProviderBase. SetValue restarts the timer from the given offset, but it is
 * ignored while the interview is resuming, so a resume does not overwrite the value restored from
 * state.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class Stopwatch3Provider : ItemWithHistoryProviderBase<double, IStopwatch3Provider, Stopwatch3State, Stopwatch3Change>, IStopwatch3Provider
    {
        public Stopwatch3Provider(IChangeFactory changeFactory)
            : base(changeFactory)
        {
        }

        public void SetValue(double value)
        {
            if (!ResumeState.IsResuming)
            {
                State.Value = value;
            }
        }

        public double GenerateNextItem() => NextItem;

        public override double CurrentValue => State.Value;
    }
}

/*
 * Builds a stopwatch that reads and resets the last action time held in the given audit log state.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using Interfaces;

    public class AuditLogStopwatchFactory : IStopwatchFactory
    {
        public IStopwatch CreateStopWatch(InterviewAuditLogState interviewAuditLogState)
        {
            return new AuditLogStopwatch(interviewAuditLogState);
        }
    }
}

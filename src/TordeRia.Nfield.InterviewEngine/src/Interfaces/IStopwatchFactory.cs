/*
 * Declares creation of a stopwatch for an interview audit log state.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    public interface IStopwatchFactory
    {
        IStopwatch CreateStopWatch(InterviewAuditLogState context);
    }
}

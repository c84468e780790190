/*
 * Collects debug log messages as strings and exposes them as a sequence.
 */
using System.Collections.Generic;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    public interface IInterviewingDebugLogging
    {
        IEnumerable<string> Logs { get; }
        void AddLogMessage(string message);
    }
}

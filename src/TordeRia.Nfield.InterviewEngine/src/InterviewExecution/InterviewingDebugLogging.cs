/*
 * Keeps the latest debug messages for an interview, each stamped with the UTC date and time and a
 * running number.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class InterviewingDebugLogging : ExecutionContextExtensionBase<IInterviewingDebugLogging>,
        IInterviewingDebugLogging
    {
        private readonly List<string> _logs = new List<string>();

        public IEnumerable<string> Logs
        {
            get
            {
                return _logs;
            }
        }

        public int LogCount { get; private set; }

        public void AddLogMessage(string message)
        {
            // The date part follows the current culture through ToShortDateString. LogCount keeps
            // rising after old entries are dropped, so the first kept number shows how many were
            // removed.
            _logs.Add(($"{DateTime.UtcNow.ToShortDateString()} {DateTime.UtcNow:HH:mm:ss.fff}") + " " + LogCount + " | " + message);
            LogCount += 1;

            const int maxLogsCount = 100;
            // At most 100 entries are kept; adding the 101st drops the oldest.
            if (_logs.Count > maxLogsCount)
            {
                _logs.RemoveAt(0);
            }
        }
    }
}

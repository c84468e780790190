/*
 * Records audit-log entries for interview navigation. Each entry carries the interview id,
 * navigation action, parser version and last question, and a stopwatch can be initialized before
 * entries are stored.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewAuditLogService
    {
        void InitializeStopWatch();

        Task StoreAuditLogEntryAsync(string interviewId, string navigationAction, string parserVersion, LastAuditLogQuestion question, CancellationToken cancellationToken);

        IEnumerable<AuditLogEntry> AuditLogEntries { get; set;}
    }
}

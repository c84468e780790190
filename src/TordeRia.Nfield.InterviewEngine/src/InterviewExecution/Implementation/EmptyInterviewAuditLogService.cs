/*
 * Stands in for the audit log service and records nothing. Storing completes at once, and the
 * stopwatch call does nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	class EmptyInterviewAuditLogService : IInterviewAuditLogService
	{
		public void InitializeStopWatch()
		{
		}

		public Task StoreAuditLogEntryAsync(string interviewId, string navigationAction, string parserVersion, LastAuditLogQuestion question, System.Threading.CancellationToken cancellationToken)
		{
			// Returns a task that has already completed, so awaiting callers go on at once.
			return Task.CompletedTask;
		}

		public IEnumerable<AuditLogEntry> AuditLogEntries { get; set; }
	}
}

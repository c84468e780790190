using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// Records each navigation (next, back, pause, ...) with the question it left and the seconds
    /// spent on it; the entries are kept in the interview state and handed to the survey.
    /// </summary>
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class InterviewAuditLogService : ExecutionContextExtensionBase<IInterviewAuditLogService, InterviewAuditLogState>, IInterviewAuditLogService
    {
        private readonly IStopwatchFactory _stopwatchFactory;
        private IStopwatch _stopwatch;

        public InterviewAuditLogService(IStopwatchFactory stopwatchFactory)
        {
            Ensure.ArgumentNotNull(stopwatchFactory, "stopwatchFactory");
            _stopwatchFactory = stopwatchFactory;
        }

        public void InitializeStopWatch()
        {
            // The factory receives the audit state; a null stopwatch is tolerated here.
            _stopwatch = _stopwatchFactory.CreateStopWatch(State);
            _stopwatch?.Restart();
            State.LastActionTime = DateTime.UtcNow;
        }

        public async Task StoreAuditLogEntryAsync(string interviewId, string navigationAction, string parserVersion, LastAuditLogQuestion question, CancellationToken cancellationToken)
        {
            // When no stopwatch exists yet, it is created on the first entry, so that entry's
            // elapsed time is close to zero.
            if (_stopwatch == null)
            {
                InitializeStopWatch();
            }

            var entry = new AuditLogEntry
            {
                InterviewId = interviewId,
                SequentialOrder = State.AuditLogEntries.Count + 1,
                QuestionId = question?.LastRuntimeId,
                QuestionType = question?.LastQuestionType,
                QuestionVariable = question?.QuestionVariable,
                NavigationAction = navigationAction,
                ElapsedTime = _stopwatch.Elapsed,
                ActionDateTime = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                Versions = parserVersion
            };
            // The entry is kept and the stopwatch restarted before the awaited store, so a failing
            // store still leaves the entry in state and the timing reset.
            State.AuditLogEntries.Add(entry);
            State.LastActionTime = DateTime.UtcNow;
            _stopwatch.Restart();

            await ExecutionContext.Survey.StoreAuditLogAsync(entry, cancellationToken);
        }

        public IEnumerable<AuditLogEntry> AuditLogEntries
        {
            get { return State.AuditLogEntries; }
            // Null becomes an empty list; ToList copies the input, so later changes to the
            // caller's sequence do not reach the state.
            set { State.AuditLogEntries = value == null ? new List<AuditLogEntry>() : value.ToList(); }
        }
    }
}

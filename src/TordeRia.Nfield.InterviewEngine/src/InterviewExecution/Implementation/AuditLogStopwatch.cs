/*
 * Stopwatch whose start time lives in the audit log state's LastActionTime, so Elapsed is the gap
 * in seconds since the last recorded action. Without a state, Elapsed is 0 and Restart does
 * nothing.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using Interfaces;

    internal class AuditLogStopwatch : IStopwatch
    {
        internal InterviewAuditLogState _interviewAuditLogState;

        public AuditLogStopwatch(InterviewAuditLogState interviewAuditLogState)
        {
            _interviewAuditLogState = interviewAuditLogState;
        }

        public double Elapsed
        {
            get
            {
                if (_interviewAuditLogState == null)
                {
                    return 0;
                }

                DateTime time1 = DateTime.UtcNow;
                double elapsed = (time1 - _interviewAuditLogState.LastActionTime).TotalSeconds;
                return elapsed;


            }
        }

        public void Restart()
        {
            if (_interviewAuditLogState == null)
            {
                return;
            }

            // Writes the current UTC time into the state, so every reader of that state measures
            // from now.
            _interviewAuditLogState.LastActionTime = DateTime.UtcNow;
        }

    }
}

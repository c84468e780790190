/*
 * Data holder for one online interview in stored form: its identity, answers, sample record
 * changes, quota levels, paradata as JSON, timing and audit log entries.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine
{
    public class StorableOnlineInterviewData
    {
        public string InterviewId { get; set; }

        public int InterviewNumber { get; set; }

        public IInterviewAnswerData InterviewAnswerData { get; set; }

        public IEnumerable<KeyValuePair<string, string>> ChangesToSampleRecord { get; set; }

        public IEnumerable<KeyValuePair<string, string>> QuotaLevels { get; set; }

        public int Reason { get; set; }

        public JObject ParaData { get; set; }

        public int ActiveSeconds { get; set; }

        public DateTime InterviewStartTime { get; set; }

        public DateTime InterviewEndTime { get; set; }

        /// <summary>
        /// Unlike the start and end times, this is nullable, so it can be left unset.
        /// </summary>
        public DateTime? InterviewLastResumeTime { get; set; }

        public IEnumerable<InterviewExecution.AuditLogEntry> AuditLogEntries { get; set; }
    }
}

/*
 * Entity recording one synchronization: its result code, time, interviewer, survey, sync type and
 * optional app version.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    using System;
    
    public class SyncHistory
    {
        public long SyncHistoryId { get; set; }
        public int SyncResult { get; set; }
        public System.DateTime LastSynchronization { get; set; }
        public string InterviewerId { get; set; }
        public string SurveyId { get; set; }
        public string SyncType { get; set; }
        public Nullable<long> AppVersion { get; set; }
    }
}

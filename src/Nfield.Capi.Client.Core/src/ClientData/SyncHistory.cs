/*
 * Serializable record of one synchronisation: its result, type, time, interviewer, survey and app
 * version.
 */
using Nfield.Capi.Client.Core.Business.Models;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using System;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class SyncHistory
    {
        public SyncResultCode SyncResult { get; set; }

        public DateTime LastSynchronization { get; set; }

        private double _timeAgo = -1;
        public double TimeAgo
        {
            get
            {
                // The default of -1 means "compute": minutes since LastSynchronization are worked
                // out from UtcNow on each read, so a sync 90 seconds ago reads as 1.5. Any
                // non-negative value set internally is returned as is instead.
                return _timeAgo < 0 ?
                    DateTime.UtcNow.Subtract(LastSynchronization).TotalMinutes :
                    _timeAgo;
            }
            internal set
            {
                _timeAgo = value;
            }
        }

        public string InterviewerId { get; set; }
        public string SurveyId { get; set; }
        public SyncType SyncType { get; set; }

        public int AppVersion { get; set; }
    }
}

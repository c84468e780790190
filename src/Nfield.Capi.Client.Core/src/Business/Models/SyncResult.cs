/*
 * Outcome of a sync run. Status, result code, sizes and duration are publicly settable; the reboot
 * need, unassignment, initial-logon flag and exception have internal setters.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;

namespace Nfield.Capi.Client.Core.Business.Models
{
    public class SyncResult
    {
        public SyncTemplatesStatus NeedsReboot { get; internal set; }
        public CommandStatusCode Status { get; set; }
        public SyncResultCode SyncResultCode { get; set; }
        public bool UnAssignedFromSurvey { get; internal set; }
        public bool IsInitialLogon { get; internal set; }
        public Exception Exception { get; internal set; }
        public double UploadedSizeInMbs { get; set; }
        public double DownloadedSizeInMbs { get; set; }
        public double SyncTimeInSeconds { get; set; }
    }
}

/*
 * Plain data holder for a survey's details screen. It holds counts as preformatted strings,
 * work-package and setting flags, and the last sync and last counts sync as separate
 * SyncHistoryViewModel values.
 */
namespace Nfield.Capi.Client.Core.Model
{
    public class SurveyDetailsViewModel
    {
        public string SurveyId { get; set; }
        public string SurveyName { get; set; }
        public string SuccessfulInterviews { get; set; }
        public string ScreenOutInterviews { get; set; }
        public string DroppedOutInterviews { get; set; }
        public string TestInterviews { get; set; }
        /// <summary>
        /// Set by the caller; nothing here derives it from LastSync.
        /// </summary>
        public bool IsLastSyncSuccessful { get; set; }
        public string ToDo { get; set; }
        public string WorkPackageDescription { get; set; }
        public bool HasWorkPackage { get; set; }
        public string WorkPackage { get; set; }
        public string QuotaTargetType { get; set; }
        public bool AutomaticSynchronization { get; set; }
        public bool InstructionsPdfExists { get; set; }
        public SyncHistoryViewModel LastSync { get; set; }
        public SyncHistoryViewModel LastCountsSync { get; set; }
    }
}

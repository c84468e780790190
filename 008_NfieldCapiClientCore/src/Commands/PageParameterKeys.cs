/*
 * String keys for values passed between pages: survey, interview, sampling point and address ids,
 * sync flags, the next page and its parameters, and location settings. Each value equals its field
 * name, and as constants they are compiled into callers, so a changed value reaches other
 * assemblies only after they are rebuilt.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public static class PageParameterKeys
    {
        public const string Syncing = "Syncing";
        public const string GoToSurveyList = "GoToSurveyList";
        public const string RedirectFromEndInterview = "RedirectFromEndInterview";
        public const string DataSaved = "DataSaved";
        public const string SurveyId = "SurveyId";
        public const string InterviewId = "InterviewId";
        public const string SamplingPointId = "SamplingPointId";
        public const string AddressId = "AddressId";
        public const string GoToSamplingPointList = "GoToSamplingPointList";
        public const string GoToAddressList = "GoToAddressList";
        public const string GoToPageUrlAfterSyncing = "GoToPageUrlAfterSyncing";
        public const string SyncType = "SyncType";
        public const string AutoStartSync = "AutoStartSync";
        public const string HasWorkPackage = "HasWorkPackage";
        public const string WorkPackage = "WorkPackage";
        public const string ReferredFromSync = "ReferredFromSync";
        public const string SyncFailed = "SyncFailed";
        public const string AutoSync = "AutoSync";
        public const string NextPage = "NextPage";
        public const string NextPageParameters = "NextPageParameters";
        /// <summary>
        /// LocationWaitTime and LocationAccuracy are only key names; nothing here fixes the units
        /// of the values stored under them.
        /// </summary>
        public const string LocationWaitTime = "LocationWaitTime";
        public const string LocationAccuracy = "LocationAccuracy";
        public const string IsRootPage = "IsRootPage";
        public const string InterviewLocation = "InterviewLocation";
    }
}

/*
 * Holds the string keys for page navigation parameters, each equal to its member name, so the code
 * that sets a parameter and the code that reads it use one constant.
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
        /// <summary>
        /// Similar-looking keys have distinct values and are not interchangeable, for example
        /// NextPage and NextPageParameters, or AutoSync and AutoStartSync.
        /// </summary>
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
        /// LocationWaitTime and LocationAccuracy are only string keys; the type and unit of the
        /// values kept under them are not fixed here.
        /// </summary>
        public const string LocationWaitTime = "LocationWaitTime";
        public const string LocationAccuracy = "LocationAccuracy";
        public const string IsRootPage = "IsRootPage";
        public const string IsInitialLogon = "IsInitialLogon";
        public const string InterviewLocation = "InterviewLocation";
    }
}

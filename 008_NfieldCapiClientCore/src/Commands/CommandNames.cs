/*
 * String names for commands, of the type ICommandProcessor.ProcessCommand takes as commandName.
 * Each value repeats its field name exactly, and as const fields the values are compiled into
 * callers, so a changed value only reaches other assemblies after they are rebuilt.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public static class CommandNames
    {
        /// <summary>
        /// Alphabetical through ValidateLocation; the last four break the order, which has no
        /// effect since a const is used only through its value.
        /// </summary>
        public const string AbortInterviewWithoutSaving = "AbortInterviewWithoutSaving";
        public const string BackButton = "BackButton";
        public const string CaptureAudio = "CaptureAudio";
        public const string CapturePhoto = "CapturePhoto";
        public const string ChangeLogDirectory = "ChangeLogDirectory";
        public const string ChangeState = "ChangeState";
        public const string CheckGps = "CheckGps";
        public const string CreateAddress = "CreateAddress";
        public const string CreateAppointment = "CreateAppointment";
        public const string CreateContact = "CreateContact";
        public const string DisplayGpsSettings = "DisplayGpsSettings";
        public const string DisplayInstructionsPdf = "DisplayInstructionsPdf";
        public const string DisplaySamplingPointImage = "DisplaySamplingPointImage";
        public const string EditSettings = "EditSettings";
        public const string EndInterview = "EndInterview";
        public const string ExitApplication = "ExitApplication";
        public const string ExitInterview = "ExitInterview";
        public const string GetAddress = "GetAddress";
        public const string GetAddressList = "GetAddressList";
        public const string GetAppointmentDetails = "GetAppointmentDetails";
        public const string GetAppointmentList = "GetAppointmentList";
        public const string GetAppointmentsForDateRange = "GetAppointmentsForDateRange";
        public const string GetContactList = "GetContactList";
        /// <summary>
        /// GetLastLocationInfo and GetLastPageParameters share a prefix but are separate names; the
        /// second pairs by name with SetCurrentPageParameters.
        /// </summary>
        public const string GetLastLocationInfo = "GetLastLocationInfo";
        public const string GetLastPageParameters = "GetLastPageParameters";
        public const string GetResponseCodeList = "GetResponseCodeList";
        public const string GetSamplingPointDetails = "GetSamplingPointDetails";
        public const string GetSamplingPointList = "GetSamplingPointList";
        public const string GetSignInParameters = "GetSignInParameters";
        public const string GetSurveyDetails = "GetSurveyDetails";
        public const string GetSurveyList = "GetSurveyList";
        public const string GetSyncHistory = "GetSyncHistory";
        /// <summary>
        /// Same string as CmdletNames.InitializeViewsCache; the constants are independent, so
        /// editing one does not change the other.
        /// </summary>
        public const string InitializeViewsCache = "InitializeViewsCache";
        public const string IsAppUpgradedSinceLastSync = "IsAppUpgradedSinceLastSync";
        public const string IsCopyAddressEnabled = "IsCopyAddressEnabled";
        public const string IsLocationAccessEnabled = "IsLocationAccessEnabled";
        public const string NavigateToPage = "NavigateToPage";
        public const string PlayMedia = "PlayMedia";
        public const string SetCurrentPageParameters = "SetCurrentPageParameters";
        public const string SetOrientation = "SetOrientation";
        /// <summary>
        /// SignIn and SignOut are command names, distinct from the cmdlet names SyncSignIn and
        /// SyncSignOut.
        /// </summary>
        public const string SignIn = "SignIn";
        public const string SignOut = "SignOut";
        public const string StartInterview = "StartInterview";
        public const string StartLocationTracking = "StartLocationTracking";
        public const string StopLocationTracking = "StopLocationTracking";
        /// <summary>
        /// Sync is the shortest name here and matches no cmdlet name, all of which are longer.
        /// </summary>
        public const string Sync = "Sync";
        public const string UpdateAddress = "UpdateAddress";
        public const string ValidateLocation = "ValidateLocation";
        public const string SetCopyAddressPreference = "SetCopyAddressPreference";
        public const string ClearDomain = "ClearDomain";
        public const string DiscardOngoingInterview = "DiscardOngoingInterview";
        public const string ClearStoredInterviewData = "ClearStoredInterviewData";
    }
}

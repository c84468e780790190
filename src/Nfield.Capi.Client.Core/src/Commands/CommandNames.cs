/*
 * String constants naming commands. Each value is spelled exactly like its identifier, so
 * CommandNames.SignIn is "SignIn". Renaming an identifier does not change its string, so code that
 * compares against the string keeps matching only while the value stays the same.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public static class CommandNames
    {
        /// <summary>
        /// These are const, so their values are copied into each compiled caller; a changed string
        /// takes effect in another assembly only after that assembly is rebuilt. Entries from here
        /// down to ValidateLocation are in alphabetical order.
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
        public const string DisplayPdfDocument = "DisplayPdfDocument";
        public const string DisplaySamplingPointImage = "DisplaySamplingPointImage";
        public const string EndInterview = "EndInterview";
        public const string ExitApplication = "ExitApplication";
        public const string ExitInterview = "ExitInterview";
        public const string GetAddress = "GetAddress";
        public const string GetAddressList = "GetAddressList";
        public const string GetAppointmentDetails = "GetAppointmentDetails";
        public const string GetAppointmentList = "GetAppointmentList";
        public const string GetAppointmentsForDateRange = "GetAppointmentsForDateRange";
        public const string GetContactList = "GetContactList";
        public const string GetDeviceProperties = "GetDeviceProperties";
        public const string GetLastLocationInfo = "GetLastLocationInfo";
        public const string GetLastPageParameters = "GetLastPageParameters";
        public const string GetResponseCodeList = "GetResponseCodeList";
        public const string GetSamplingPointDetails = "GetSamplingPointDetails";
        public const string GetSamplingPointList = "GetSamplingPointList";
        public const string GetSignInParameters = "GetSignInParameters";
        public const string GetSurveyDetails = "GetSurveyDetails";
        public const string GetSurveyList = "GetSurveyList";
        public const string GetSyncHistory = "GetSyncHistory";
        public const string InitializeViewsCache = "InitializeViewsCache";
        public const string IsCopyAddressEnabled = "IsCopyAddressEnabled";
        public const string IsLocationAccessEnabled = "IsLocationAccessEnabled";
        public const string NavigateToPage = "NavigateToPage";
        public const string PlayMedia = "PlayMedia";
        public const string SetCurrentPageParameters = "SetCurrentPageParameters";
        public const string SetOrientation = "SetOrientation";
        public const string SignIn = "SignIn";
        public const string SignOut = "SignOut";
        public const string StartInterview = "StartInterview";
        public const string StartLocationTracking = "StartLocationTracking";
        public const string StopLocationTracking = "StopLocationTracking";
        public const string Sync = "Sync";
        public const string UpdateAddress = "UpdateAddress";
        public const string ValidateLocation = "ValidateLocation";
        /// <summary>
        /// From here on the entries are not in alphabetical order, so search the whole class before
        /// adding a name.
        /// </summary>
        public const string SetCopyAddressPreference = "SetCopyAddressPreference";
        public const string ClearDomain = "ClearDomain";
        public const string DiscardOngoingInterview = "DiscardOngoingInterview";
        public const string ClearStoredInterviewData = "ClearStoredInterviewData";
        public const string TestConnection = "TestConnection";
        public const string RebootApplication = "RebootApplication";
    }
}

/*
 * Holds the string names of the command steps used across the client as public constants, so
 * callers use a compile-time constant rather than a repeated literal. Each value is spelled
 * exactly like its member name, so nameof(CmdletNames.X) and CmdletNames.X give the same string.
 * No two constants share a value. The class has no methods or state, so nothing here depends on
 * the order of calls.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// The class is static, so it cannot be instantiated. Each const value is copied into the
    /// calling code at compile time, so a changed string reaches another assembly only after that
    /// assembly is rebuilt.
    /// </summary>
    public static class CmdletNames
    {
        /// <summary>
        /// Values are matched as whole strings. Renaming a member without touching its value keeps
        /// the string; changing the value alone breaks its match with the member name.
        /// </summary>
        public const string AddInterviewStartTimeToCurrentContact = "AddInterviewStartTimeToCurrentContact";
        public const string CreateResultForAddress = "CreateResultForAddress";
        public const string DeleteFolders = "DeleteFolders";
        public const string DeleteInstructionsPdf = "DeleteInstructionsPdf";
        public const string DeleteLocalTemplates = "DeleteLocalTemplates";
        public const string DeleteLocalThemes = "DeleteLocalThemes";
        public const string DeleteSurvey = "DeleteSurvey";
        public const string DownloadInstructionsPdf = "DownloadInstructionsPdf";
        public const string DownloadResponseCodes = "DownloadResponseCodes";
        public const string DownloadSurveyDetails = "DownloadSurveyDetails";
        public const string DownloadSurveyQuickCode = "DownloadSurveyQuickCode";
        /// <summary>
        /// DownloadResponseCodes and DownloadSurveyResponseCodes are separate constants with
        /// different values. So are DownloadSurveyCounts, DownloadSamplingPointCounts and
        /// DownloadSPCounts further down. Picking the wrong one of such a group gives a different
        /// name, not an error.
        /// </summary>
        public const string DownloadSurveyResponseCodes = "DownloadSurveyResponseCodes";
        public const string DownloadSurveySettings = "DownloadSurveySettings";
        public const string DownloadWorkPackage = "DownloadWorkPackage";
        public const string GetAddressParaData = "GetAddressParaData";
        public const string GetLocalTemplates = "GetLocalTemplates";
        public const string GetLocalThemes = "GetLocalThemes";
        public const string GetServerTemplates = "GetServerTemplates";
        /// <summary>
        /// Declaration order does not affect any value. UpdateEnabledFeatures,
        /// StoreRecoveryDatesParaData and UpdateSyncStatus sit outside alphabetical order without
        /// any effect.
        /// </summary>
        public const string UpdateEnabledFeatures = "UpdateEnabledFeatures";
        public const string InitializeViewsCache = "InitializeViewsCache";
        public const string ListFolders = "ListFolders";
        public const string MoveInstructionsPdf = "MoveInstructionsPdf";
        public const string MoveSurveyQuickCode = "MoveSurveyQuickCode";
        public const string NavigateToInterview = "NavigateToInterview";
        public const string SaveSyncHistory = "SaveSyncHistory";
        public const string SetupCurrentInterviewRepository = "SetupCurrentInterviewRepository";
        public const string StopViewsCache = "StopViewsCache";
        public const string StoreSurvey = "StoreSurvey";
        public const string StoreRecoveryDatesParaData = "StoreRecoveryDatesParaData";
        public const string SyncDefaultTemplate = "SyncDefaultTemplate";
        public const string SyncSamplingPointAddresses = "SyncSamplingPointAddresses";
        public const string SyncSamplingPointImages = "SyncSamplingPointImages";
        public const string SyncSamplingPoints = "SyncSamplingPoints";
        public const string SyncSignIn = "SyncSignIn";
        public const string SyncSignOut = "SyncSignOut";
        /// <summary>
        /// Several names differ only by a trailing s: SyncSurvey and SyncSurveys, SyncTemplate and
        /// SyncTemplates, GetSurvey and GetSurveys. An ordinal string comparison keeps each pair
        /// apart.
        /// </summary>
        public const string SyncSurvey = "SyncSurvey";
        public const string UpdateSyncStatus = "UpdateSyncStatus";
        public const string SyncSurveyMedia = "SyncSurveyMedia";
        public const string SyncSurveys = "SyncSurveys";
        public const string SyncTemplate = "SyncTemplate";
        public const string SyncTemplates = "SyncTemplates";
        public const string SyncTheme = "SyncTheme";
        public const string UploadCapturedMedia = "UploadCapturedMedia";
        public const string UploadDatabase = "UploadDatabase";
        public const string UploadLogs = "UploadLogs";
        public const string UploadUnexpectedErrors = "UploadUnexpectedErrors";
        public const string UploadDomainVaultFolder = "UploadDomainVaultFolder";
        public const string GetSurveys = "GetSurveys";
        public const string GetSurvey = "GetSurvey";
        public const string GetSurveyMedia = "GetSurveyMedia";
        public const string GetLocalMedia = "GetLocalMedia";
        public const string GetMediaToDownload = "GetMediaToDownload";
        /// <summary>
        /// The GetFileSizeOf and GetSizeOf names, and the Determine...DownloadSize names below,
        /// form families by prefix only. The prefix is part of each value, and nothing here groups
        /// them.
        /// </summary>
        public const string GetFileSizeOfCapturedMedia = "GetFileSizeOfCapturedMedia";
        public const string GetSizeOfDomainVaultFolder = "GetSizeOfDomainVaultFolder";
        public const string GetFileSizeOfCurrentDomainDatabase = "GetFileSizeOfCurrentDomainDatabase";
        public const string GetFileSizeOfDefaultTemplate = "GetFileSizeOfDefaultTemplate";
        public const string GetFileSizeOfLogs = "GetFileSizeOfLogs";
        public const string CreateInterviewData = "CreateInterviewData";
        public const string DownloadSurveyCounts = "DownloadSurveyCounts";
        public const string DownloadSamplingPointCounts = "DownloadSamplingPointCounts";
        public const string DownloadSPCounts = "DownloadSPCounts";
        public const string DetermineSurveysMediaDownloadFiles = "DetermineSurveysMediaDownloadFiles";
        public const string DetermineTemplateDownloadSize = "DetermineTemplateDownloadSize";
        public const string DetermineSamplingPointImageDownloadSize = "DetermineSamplingPointImageDownloadSize";
        public const string DetermineQuickCodeDownloadSize = "DetermineQuickCodeDownloadSize";
        public const string DetermineInterviewerInstructionDownloadSize = "DetermineInterviewerInstructionDownloadSize";
        public const string UploadSurvey = "UploadSurvey";
        public const string PrepareDownload = "PrepareDownload";
        public const string StopGlobalRecording = "StopGlobalRecording";
        public const string SetScreenOrientation = "SetScreenOrientation";
        public const string StoreLocation = "StoreLocation";
        public const string StoreParaData = "StoreParaData";
        public const string StoreSurveyETag = "StoreSurveyETag";
        public const string SignInterviewResult = "SignInterviewResult";
        public const string CleanCurrentInterviewAndWebCache = "CleanCurrentInterviewAndWebCache";
        public const string DeleteOnGoingInterviewData = "DeleteOnGoingInterviewData";
        public const string KickoffAutoSync = "KickoffAutoSync";
        public const string NavigateFromInterview = "NavigateFromInterview";
        public const string StoreAddressParaData = "StoreAddressParaData";
        public const string ShowLocationValidationScreen = "ShowLocationValidationScreen";
        public const string DeleteCapturedMediaForSurvey = "DeleteCapturedMediaForSurvey";
        /// <summary>
        /// A new step needs a new constant whose value equals its name and differs from every
        /// existing value.
        /// </summary>
        public const string MarkInterviewResultAsUnmodified = "MarkInterviewResultAsUnmodified";
    }
}

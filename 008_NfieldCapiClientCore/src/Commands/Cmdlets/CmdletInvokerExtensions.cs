namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System.Collections.Generic;

    using Newtonsoft.Json.Linq;

    using TordeRia.Nfield;
    using TordeRia.Nfield.Models;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Communication;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Utilities;

    /// <summary>
    /// These are typed wrappers that turn calls into cmdlet invocations by name. Each string must
    /// match a CmdletDefinition name exactly, and the anonymous object's property names become the
    /// parameter names, so renaming a local variable changes the parameter sent.
    /// </summary>
    internal static class CmdletInvokerExtensions
    {
        #region Templates

        /// <summary>
        /// Gets a list of the folders stored in a path.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="path">path</param>
        public static IEnumerable<string> ListFolders(this ICmdletInvoker cmdletInvoker, string path)
        {
            // The property is named "path" after the variable, and the receiving parameters type
            // must have a member of that name.
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<string>>("ListFolders", new { path });
        }

        /// <summary>
        /// Deletes folders.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="rootFolder">rootFolder</param>
        /// <param name="foldersToDelete">foldersToDelete</param>
        public static void DeleteFolders(this ICmdletInvoker cmdletInvoker, string rootFolder, IEnumerable<string> foldersToDelete)
        {
            cmdletInvoker.InvokeCmdlet("DeleteFolders", new { rootFolder, foldersToDelete });
        }

        public static IEnumerable<string> GetLocalTemplates(this ICmdletInvoker cmdletInvoker)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<string>>("GetLocalTemplates");
        }

        /// <summary>
        /// Executes the encryption key exchange cmdlet.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="authenticationResult">AuthenticationResult</param>
        /// <param name="password">password</param>
        public static void ExchangeEncryptionKey(this ICmdletInvoker cmdletInvoker, AuthenticationResult authenticationResult, string password)
        {
            cmdletInvoker.InvokeCmdlet("ExchangeEncryptionKey", new { authenticationResult, password });
        }

        /// <summary>
        /// Executes the signing key exchange cmdlet.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="authenticationResult">AuthenticationResult</param>
        /// <param name="password">password</param>
        public static void ExchangeSigningKey(this ICmdletInvoker cmdletInvoker, AuthenticationResult authenticationResult, string password)
        {
            cmdletInvoker.InvokeCmdlet("ExchangeSigningKey", new { authenticationResult, password });
        }

        /// <summary>
        /// Deletes templates.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="domainId">domainId</param>
        /// <param name="templatesToDelete">templatesToDelete</param>
        public static void DeleteLocalTemplates(this ICmdletInvoker cmdletInvoker, string domainId, IEnumerable<string> templatesToDelete)
        {
            cmdletInvoker.InvokeCmdlet("DeleteLocalTemplates", new { domainId, templatesToDelete });
        }

        /// <summary>
        /// Gets the themes stored locally for a template.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="templateName">templateName</param>
        public static IEnumerable<string> GetLocalThemes(this ICmdletInvoker cmdletInvoker, string templateName)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<string>>("GetLocalThemes", new { templateName });
        }

        /// <summary>
        /// Deletes themes.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="templateInfo">templateInfo</param>
        /// <param name="themesToDelete">themesToDelete</param>
        public static void DeleteLocalThemes(this ICmdletInvoker cmdletInvoker, TemplateInfo templateInfo, IEnumerable<string> themesToDelete)
        {
            cmdletInvoker.InvokeCmdlet("DeleteLocalThemes", new { templateInfo, themesToDelete });
        }

        public static IEnumerable<TemplateInfo> GetServerTemplates(this ICmdletInvoker cmdletInvoker)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<TemplateInfo>>("GetServerTemplates");
        }

        /// <summary>
        /// Syncs the default template.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        public static void SyncDefaultTemplate(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("SyncDefaultTemplate");
        }

        public static void SyncTemplate(this ICmdletInvoker cmdletInvoker, TemplateInfo templateInfo)
        {
            cmdletInvoker.InvokeCmdlet("SyncTemplate", new { templateInfo });
        }

        public static void SyncTheme(this ICmdletInvoker cmdletInvoker, ThemeInfo themeInfo)
        {
            cmdletInvoker.InvokeCmdlet("SyncTheme", new { themeInfo });
        }

        /// <summary>
        /// Syncs the templates.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="downloadData">DownloadData</param>
        public static bool SyncTemplates(this ICmdletInvoker cmdletInvoker, DownloadData downloadData)
        {
            return cmdletInvoker.InvokeCmdletWithResult<bool>(
                "SyncTemplates", new { downloadData.HasDefaultTemplateChanged, downloadData.TemplateList });
        }

        /// <summary>
        /// Syncs the response codes.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="domainId">domainId</param>
        public static void DownloadResponseCodes(this ICmdletInvoker cmdletInvoker, string domainId)
        {
            // The explicit "domainId =" produces the same property name as shorthand would.
            cmdletInvoker.InvokeCmdlet("DownloadResponseCodes", new { domainId = domainId });
        }

        /// <summary>
        /// Syncs the enabled features.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        public static bool UpdateEnabledFeatures(this ICmdletInvoker cmdletInvoker)
        {
            return cmdletInvoker.InvokeCmdletWithResult<bool>("UpdateEnabledFeatures");
        }

        #endregion

        #region Surveys

        /// <summary>
        /// Syncs the Work Package.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        public static JObject DownloadWorkPackage(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<JObject>("DownloadWorkPackage", new { surveyId });
        }

        /// <summary>
        /// Syncs the question response codes.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        public static void DownloadSurveyResponseCodes(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("DownloadSurveyResponseCodes", new { surveyId });
        }

        /// <summary>
        /// Prepares the overall list of surveys.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        public static DownloadData PrepareDownload(this ICmdletInvoker cmdletInvoker, bool isInitialLogon)
        {
            return cmdletInvoker.InvokeCmdletWithResult<DownloadData>("PrepareDownload", new { isInitialLogon });
        }

        public static void SyncSurveys(this ICmdletInvoker cmdletInvoker, IEnumerable<SurveyMediaFiles> surveysList)
        {
            cmdletInvoker.InvokeCmdlet("SyncSurveys", new { surveysList });
        }

        public static void SyncSurvey(this ICmdletInvoker cmdletInvoker, SurveyMediaFiles surveyMediaFiles, bool updateIfExists)
        {
            cmdletInvoker.InvokeCmdlet("SyncSurvey", new { surveyMediaFiles, updateIfExists });
        }

        /// <summary>
        /// Delete a given survey.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">Survey Identifier</param>
        /// <param name="notifyService">If true, sends a notification to the service; otherwise, no notification is sent</param>
        public static void DeleteSurvey(this ICmdletInvoker cmdletInvoker, string surveyId, bool notifyService)
        {
            cmdletInvoker.InvokeCmdlet("DeleteSurvey", new { surveyId, notifyService });
        }

        /// <summary>
        /// Get all projects applicable to the current interviewer.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        public static IEnumerable<SurveyInfo> GetSurveysFromServer(this ICmdletInvoker cmdletInvoker)
        {
            // The wrapper name differs from the command name "GetSurveys", so searching by method
            // name will not find the cmdlet.
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<SurveyInfo>>("GetSurveys");
        }

        /// <summary>
        /// Gets the data of a given Survey.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">Survey Identifier</param>
        public static SurveyInfo GetSurveyFromServer(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            // The command name "GetSurvey" differs from this method's name.
            return cmdletInvoker.InvokeCmdletWithResult<SurveyInfo>("GetSurvey", new { surveyId });
        }

        /// <summary>
        /// Gets the list of media items available for a given Survey.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">Survey Identifier</param>
        public static IEnumerable<FileWithHash> GetSurveyMedia(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<FileWithHash>>("GetSurveyMedia", new { surveyId });
        }

        /// <summary>
        /// Get the list of media items in a given folder.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">Survey Identifier</param>
        /// <param name="path">Root Path in which to search local media items</param>
        public static IEnumerable<string> GetLocalMedia(this ICmdletInvoker cmdletInvoker, string surveyId, string path)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<string>>("GetLocalMedia", new { surveyId, path });
        }

        /// <summary>
        /// Determines files that should be downloaded (no md5 yet, new files or md5 different)
        /// or that should be deleted (no longer on the server, but we have it locally)
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="mediaOnServer">Media Available on the Server</param>
        /// <param name="localFilePath">The path where the survey media is stored locally</param>
        /// <param name="localMedia">Local Media</param>
        /// <param name="surveyId">Survey Identifier</param>
        public static IEnumerable<FileWithHash> GetMediaToDownload(
            this ICmdletInvoker cmdletInvoker, IEnumerable<FileWithHash> mediaOnServer, string localFilePath, IEnumerable<string> localMedia, string surveyId)
        {
            return
                cmdletInvoker.InvokeCmdletWithResult<IEnumerable<FileWithHash>>(
                    "GetMediaToDownload", new { mediaOnServer, localFilePath, localMedia, surveyId });
        }

        /// <summary>
        /// Syncs the sampling point.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="survey">The survey whose sampling point to sync</param>
        public static void SyncSamplingPoints(this ICmdletInvoker cmdletInvoker, Survey survey)
        {
            cmdletInvoker.InvokeCmdlet("SyncSamplingPoints", new { survey });
        }

        /// <summary>
        /// Syncs the addresses.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        /// <param name="samplingPointId">samplingPointId</param>
        public static void SyncSamplingPointAddresses(this ICmdletInvoker cmdletInvoker, string surveyId, string samplingPointId)
        {
            cmdletInvoker.InvokeCmdlet("SyncSamplingPointAddresses", new { surveyId, samplingPointId });
        }

        /// <summary>
        /// Syncs the survey details.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        public static Survey DownloadSurveyDetails(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<Survey>("DownloadSurveyDetails", new { surveyId });
        }

        public static IEnumerable<SurveySetting> DownloadSurveySettings(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<SurveySetting>>("DownloadSurveySettings", new { surveyId });
        }

        public static bool DownloadSurveyQuickCode(this ICmdletInvoker cmdletInvoker, string surveyId, string quickCodeMd5, string quickCodeAccessUri)
        {
            return cmdletInvoker.InvokeCmdletWithResult<bool>(
                "DownloadSurveyQuickCode", new { surveyId, quickCodeMd5, quickCodeAccessUri });
        }

        public static bool DownloadInstructionsPdf(
            this ICmdletInvoker cmdletInvoker, string surveyId, string instructionsPdfMd5, string instructionsPdfAccessUri)
        {
            return cmdletInvoker.InvokeCmdletWithResult<bool>(
                "DownloadInstructionsPdf", new { surveyId, instructionsPdfMd5, instructionsPdfAccessUri });
        }

        /// <summary>
        /// Syncs the survey Media.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyMediaFiles">surveyMediaFiles</param>
        public static void SyncSurveyMedia(this ICmdletInvoker cmdletInvoker, SurveyMediaFiles surveyMediaFiles)
        {
            cmdletInvoker.InvokeCmdlet("SyncSurveyMedia", new { surveyMediaFiles });
        }

        /// <summary>
        /// Syncs the sampling point images.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        /// <param name="samplingPoints">samplingPoints</param>
        public static void SyncSamplingPointImages(
            this ICmdletInvoker cmdletInvoker, string surveyId, IEnumerable<SamplingPoint> samplingPoints)
        {
            cmdletInvoker.InvokeCmdlet("SyncSamplingPointImages", new { surveyId, samplingPoints });
        }

        public static void DeleteCapturedMediaForSurvey(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("DeleteCapturedMediaForSurvey", new { surveyId });
        }

        public static void MoveSurveyQuickCode(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("MoveSurveyQuickCode", new { surveyId });
        }

        public static void MoveInstructionsPdf(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("MoveInstructionsPdf", new { surveyId });
        }

        public static void DeleteInstructionsPdf(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("DeleteInstructionsPdf", new { surveyId });
        }

        /// <summary>
        /// Stores the survey results.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="survey">survey</param>
        public static void StoreSurvey(this ICmdletInvoker cmdletInvoker, Survey survey)
        {
            cmdletInvoker.InvokeCmdlet("StoreSurvey", new { survey });
        }

        #endregion

        #region Interviews

        /// <summary>
        ///   <para>
        /// Initializes the interview cache which is used as a join table to provide performance for querying
        /// interviews across multiple surveys.
        /// </para>
        ///   <para>This cache is populated initially when the user logs in, so only needs to be populated
        /// for an individual survey when an interview is committed, or when syncing one survey with the server.
        /// </para>
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        public static void InitializeInterviewsCache(this ICmdletInvoker cmdletInvoker)
        {
            // The command is registered as "InitializeViewsCache", not under this method's name.
            cmdletInvoker.InvokeCmdlet("InitializeViewsCache");
        }

        /// <summary>
        /// Gets the params for the current address.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="addressId">addressId</param>
        /// <param name="samplingPointId">samplingPointId</param>
        /// <param name="surveyId">surveyId</param>
        public static JToken GetAddressParaData(this ICmdletInvoker cmdletInvoker, string addressId, string samplingPointId, string surveyId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<JToken>("GetAddressParaData", new { addressId, samplingPointId, surveyId });
        }

        /// <summary>
        /// Navigates from the Survey Overview screen to an interview, going via the intermediate screen.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">Survey Identifier</param>
        /// <param name="interviewerId">Interviewer Identifier</param>
        /// <param name="startInterviewType">Type of start of the Interview (set of questions to show)</param>
        public static void NavigateToInterview(
            this ICmdletInvoker cmdletInvoker, string surveyId, string interviewerId, StartInterviewType startInterviewType)
        {
            cmdletInvoker.InvokeCmdlet("NavigateToInterview", new { surveyId, interviewerId, startInterviewType });
        }

        public static void AddInterviewStartTimeToCurrentContact(
            this ICmdletInvoker cmdletInvoker, string addressId, string samplingPointId, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("AddInterviewStartTimeToCurrentContact", new { addressId, samplingPointId, surveyId });
        }

        public static void SetupCurrentInterviewRepository(this ICmdletInvoker cmdletInvoker, IInterviewStartContext interviewStartContext)
        {
            cmdletInvoker.InvokeCmdlet("SetupCurrentInterviewRepository", new { interviewStartContext });
        }

        public static void StopInterviewsCache(this ICmdletInvoker cmdletInvoker)
        {
            // The command is registered as "StopViewsCache", matching the name used by
            // InitializeInterviewsCache.
            cmdletInvoker.InvokeCmdlet("StopViewsCache");
        }

        public static void UploadDatabase(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("UploadDatabase");
        }

        public static void UploadLogs(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("UploadLogs");
        }

        public static void UploadUnexpectedErrors(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("UploadUnexpectedErrors");
        }

        public static void UploadDomainVaultFolder(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("UploadDomainVaultFolder");
        }

        public static string CreateResultForAddress(this ICmdletInvoker cmdletInvoker, Address address, bool isIntermediate)
        {
            return cmdletInvoker.InvokeCmdletWithResult<string>("CreateResultForAddress", new { address, isIntermediate });
        }

        public static void UploadCapturedMedia(this ICmdletInvoker cmdletInvoker, string surveyId, IDictionary<string, bool> interviews)
        {
            cmdletInvoker.InvokeCmdlet("UploadCapturedMedia", new { surveyId, interviews });
        }

        public static void UploadSurvey(this ICmdletInvoker cmdletInvoker, string surveyId, SyncType syncType)
        {
            cmdletInvoker.InvokeCmdlet("UploadSurvey", new { surveyId, syncType });
        }

        #endregion

        #region Sizing

        public static long GetSizeOfCapturedMediaToUpload(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            // The command name "GetFileSizeOfCapturedMedia" differs from this method's name.
            return cmdletInvoker.InvokeCmdletWithResult<long>("GetFileSizeOfCapturedMedia", new { surveyId });
        }

        public static long GetSizeOfDomainVaultFolder(this ICmdletInvoker cmdletInvoker)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>("GetSizeOfDomainVaultFolder");
        }

        public static long GetFileSizeOfLogs(this ICmdletInvoker cmdletInvoker)
        {
            // This runs GetFileSizeOfLogsCmdlet, which recycles the current log first, so calling
            // it has the side effect of closing the active log file.
            return cmdletInvoker.InvokeCmdletWithResult<long>("GetFileSizeOfLogs");
        }

        public static long GetFileSizeOfCurrentDomainDatabase(this ICmdletInvoker cmdletInvoker)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>("GetFileSizeOfCurrentDomainDatabase");
        }

        public static long GetFileSizeOfDefaultTemplate(this ICmdletInvoker cmdletInvoker)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>("GetFileSizeOfDefaultTemplate");
        }

        /// <summary>
        /// Creates the InterviewData.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="interviewResult">interviewResult</param>
        /// <param name="includeAllData">True if all data should be included</param>
        /// <param name="includeParaData">True if para data should be included</param>
        /// <param name="includeClosedAnswerData">True if closed answer data should be included</param>
        public static JObject CreateInterviewData(
            this ICmdletInvoker cmdletInvoker, InterviewResult interviewResult, bool includeAllData, bool includeParaData, bool includeClosedAnswerData)
        {
            return
                cmdletInvoker.InvokeCmdletWithResult<JObject>(
                    "CreateInterviewData",
                    new { interviewResult, includeAllData, includeParaData, includeClosedAnswerData });
        }

        /// <summary>
        /// Syncs the question counts.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        public static bool DownloadSurveyCounts(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<bool>("DownloadSurveyCounts", new { surveyId });
        }

        /// <summary>
        /// Syncs the question counts.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        /// <param name="samplingPointId">samplingPointId</param>
        public static bool DownloadSamplingPointCounts(this ICmdletInvoker cmdletInvoker, string surveyId, string samplingPointId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<bool>("DownloadSamplingPointCounts", new { surveyId, samplingPointId });
        }

        public static IEnumerable<SurveyMediaFiles> DetermineSurveysMediaDownloadFiles(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            // A null or empty surveyId sends no parameters at all rather than an empty id, so the
            // target cmdlet must accept being invoked without parameters in that case.
            var parameters = !string.IsNullOrEmpty(surveyId) ? new { surveyId } : null;
            return
                cmdletInvoker.InvokeCmdletWithResult<IEnumerable<SurveyMediaFiles>>("DetermineSurveysMediaDownloadFiles", parameters);
        }

        public static long DetermineTemplateDownloadSize(this ICmdletInvoker cmdletInvoker)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>("DetermineTemplateDownloadSize");
        }

        public static long DetermineSamplingPointImageDownloadSize(this ICmdletInvoker cmdletInvoker, SurveyInfo surveyInfo)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>("DetermineSamplingPointImageDownloadSize", new { surveyInfo });
        }

        public static long DetermineQuickCodeDownloadSize(this ICmdletInvoker cmdletInvoker, SurveyInfo surveyInfo)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>("DetermineQuickCodeDownloadSize", new { surveyInfo });
        }

        public static long DetermineInterviewerInstructionDownloadSize(this ICmdletInvoker cmdletInvoker, SurveyInfo surveyInfo)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>("DetermineInterviewerInstructionDownloadSize", new { surveyInfo });
        }
        #endregion

        public static void SyncSignIn(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("SyncSignIn");
        }

        public static void SyncSignOut(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("SyncSignOut");
        }

        /// <summary>
        /// Saves the sync history
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        /// <param name="successState">True if the download was successful, false otherwise</param>
        /// <param name="syncType">syncType</param>
        public static void SaveSyncHistory(this ICmdletInvoker cmdletInvoker, string surveyId, bool successState, SyncType syncType)
        {
            cmdletInvoker.InvokeCmdlet("SaveSyncHistory", new { surveyId, successState, syncType });
        }

        /// <summary>
        /// Stops the audio/video recording if it is running.
        /// </summary>
        public static void StopGlobalRecording(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("StopGlobalRecording");
        }
        
        /// <summary>
        /// Changes the screen orientation on the device.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="orientation">Screen orientation.</param>
        /// <param name="immediate">True if the screen should be changed immediately, otherwise false.</param>
        public static void SetScreenOrientation(this ICmdletInvoker cmdletInvoker, InterviewOrientation orientation, bool immediate)
        {
            cmdletInvoker.InvokeCmdlet("SetScreenOrientation", new { orientation, immediate });
        }

        /// <summary>
        /// Stores the location.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        /// <param name="interviewId">interviewId</param>
        public static void StoreLocation(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId)
        {
            cmdletInvoker.InvokeCmdlet("StoreLocation", new { surveyId, interviewId });
        }

        /// <summary>
        /// Stores the para data.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        /// <param name="interviewId">interviewId</param>
        public static void StoreParaData(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId)
        {
            cmdletInvoker.InvokeCmdlet("StoreParaData", new { surveyId, interviewId });
        }

        /// <summary>
        /// Stores the survey ETag.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        public static void StoreSurveyETag(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("StoreSurveyETag", new { surveyId });
        }

        /// <summary>
        ///  Signs the interview result.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        /// <param name="interviewId">interviewId</param>
        public static void SignInterviewResult(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId)
        {
            cmdletInvoker.InvokeCmdlet("SignInterviewResult", new { surveyId, interviewId });
        }

        /// <summary>
        /// Marks the interview result as unmodified.
        /// </summary>
        /// <param name="cmdletInvoker">ICmdletInvoker</param>
        /// <param name="surveyId">surveyId</param>
        /// <param name="interviewId">interviewId</param>
        public static void MarkInterviewResultAsUnmodified(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId)
        {
            cmdletInvoker.InvokeCmdlet("MarkInterviewResultAsUnmodified", new { surveyId, interviewId });
        }

        public static void RemoveCurrentInterview(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("RemoveCurrentInterview");
        }

        public static void KickoffAutoSync(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("KickoffAutoSync", new { surveyId });
        }

        public static void NavigateFromInterview(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId, string addressId, string samplingPointId, bool isSuspended, bool dataSaved)
        {
            cmdletInvoker.InvokeCmdlet("NavigateFromInterview", new { surveyId, interviewId, addressId, samplingPointId, isSuspended, dataSaved });
        }

        public static void StoreAddressParaData(this ICmdletInvoker cmdletInvoker, string addressId, string samplingPointId, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("StoreAddressParaData", new { addressId, samplingPointId, surveyId });
        }

        public static bool ShowLocationValidationScreen(this ICmdletInvoker cmdletInvoker, bool requiresLocationValidation, int requiredAccuracy, JObject locationData)
        {
            // The property names requiresLocationValidation, requiredAccuracy and locationData
            // must match the target parameters type.
            return cmdletInvoker.InvokeCmdletWithResult<bool>("ShowLocationValidationScreen", new {requiresLocationValidation, requiredAccuracy, locationData});
        }

        public static void UpdateSyncStatus(this ICmdletInvoker cmdletInvoker, SyncType syncType, bool isSuccessful)
        {
            // Two overloads share one command name. This one sends no surveyId, so the receiving
            // parameters type must tolerate a missing surveyId.
            cmdletInvoker.InvokeCmdlet("UpdateSyncStatus", new { syncType, isSuccessful });
        }

        public static void UpdateSyncStatus(this ICmdletInvoker cmdletInvoker, SyncType syncType, string surveyId, bool isSuccessful)
        {
            cmdletInvoker.InvokeCmdlet("UpdateSyncStatus", new { syncType, surveyId, isSuccessful });
        }
    }
}

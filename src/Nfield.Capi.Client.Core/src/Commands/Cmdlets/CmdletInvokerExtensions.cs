/*
 * Gives ICmdletInvoker one typed extension method per cmdlet, so callers write a method call
 * instead of a cmdlet name string and an argument object. Each method sends a fixed cmdlet name
 * and, where it has inputs, an anonymous object whose property names label the values. Synchronous
 * members call InvokeCmdlet or InvokeCmdletWithResult and block the caller. Asynchronous members
 * pass their CancellationToken to the Async variants and await with ConfigureAwait(false). No
 * state is kept here: data moves between steps only through the caller, as when
 * PrepareDownloadAsync yields the DownloadData that SyncTemplatesAsync consumes, or
 * GetSurveyMediaAsync and GetLocalMedia supply the inputs of GetMediaToDownload.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Utilities;
using Newtonsoft.Json.Linq;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.Models;
using InterviewResult = TordeRia.Nfield.Models.InterviewResult;
using TemplateInfo = Nfield.Capi.Client.Core.ClientData.TemplateInfo;
using ThemeInfo = Nfield.Capi.Client.Core.ClientData.ThemeInfo;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Internal and static, so these extensions are visible only inside this assembly and carry no
    /// instance state between calls.
    /// </summary>
    internal static class CmdletInvokerExtensions
    {
        #region Sync Templates

        /// <summary>
        /// Blocks until the invoker returns; the path goes unchanged under the argument name Path,
        /// and the string list is typed by the generic argument, not converted here.
        /// </summary>
        public static IEnumerable<string> ListFolders(this ICmdletInvoker cmdletInvoker, string path)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<string>>("ListFolders", new { Path = path });
        }

        /// <summary>
        /// The folder list is forwarded as given and not enumerated or copied here, so a lazily
        /// built sequence is still unevaluated when it reaches the invoker.
        /// </summary>
        public static void DeleteFolders(this ICmdletInvoker cmdletInvoker, string rootFolder, IEnumerable<string> foldersToDelete)
        {
            cmdletInvoker.InvokeCmdlet(
                "DeleteFolders",
                new { RootFolder = rootFolder, FoldersToDelete = foldersToDelete });
        }

        /// <summary>
        /// Uses the invoker overload with no argument object, so the cmdlet receives only its name.
        /// </summary>
        public static IEnumerable<string> GetLocalTemplates(this ICmdletInvoker cmdletInvoker)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<string>>("GetLocalTemplates");
        }

        /// <summary>
        /// Pairs with GetLocalTemplates: a caller can compare that list with server data and pass
        /// the surplus names here together with the DomainId.
        /// </summary>
        public static void DeleteLocalTemplates(this ICmdletInvoker cmdletInvoker, string domainId, IEnumerable<string> templatesToDelete)
        {
            cmdletInvoker.InvokeCmdlet(
                "DeleteLocalTemplates",
                new { DomainId = domainId, TemplatesToDelete = templatesToDelete });
        }

        /// <summary>
        /// Identifies the template by name string, while DeleteLocalThemes below needs the whole
        /// TemplateInfo object.
        /// </summary>
        public static IEnumerable<string> GetLocalThemes(this ICmdletInvoker cmdletInvoker, string templateName)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<string>>("GetLocalThemes", new { TemplateName = templateName });
        }

        /// <summary>
        /// The entire TemplateInfo is sent, not just its name, so the cmdlet gets every field the
        /// caller's object holds.
        /// </summary>
        public static void DeleteLocalThemes(this ICmdletInvoker cmdletInvoker, TemplateInfo templateInfo, IEnumerable<string> themesToDelete)
        {
            cmdletInvoker.InvokeCmdlet(
                "DeleteLocalThemes",
                new { TemplateInfo = templateInfo, ThemesToDelete = themesToDelete });
        }

        /// <summary>
        /// The returned TemplateInfo items are the same type that SyncTemplateAsync and
        /// DeleteLocalThemes accept, so one server listing can drive both syncing and deleting.
        /// </summary>
        public static async Task<IEnumerable<TemplateInfo>> GetServerTemplatesAsync(this ICmdletInvoker cmdletInvoker, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the continuation run on any thread; the awaited value is
            // returned directly, and a fault or cancellation from the invoker surfaces through
            // this method's task.
            return await cmdletInvoker.InvokeCmdletWithResultAsync<IEnumerable<TemplateInfo>>(
                "GetServerTemplates", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes no arguments other than the token; which template is the default is left to the
        /// cmdlet.
        /// </summary>
        public static async Task SyncDefaultTemplateAsync(this ICmdletInvoker cmdletInvoker, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("SyncDefaultTemplate", cancellationToken).ConfigureAwait(false);
        }

        public static async Task SyncTemplateAsync(this ICmdletInvoker cmdletInvoker, TemplateInfo templateInfo, CancellationToken cancellationToken)
        {
            // The template travels under the name TemplateInfo, and the token lets the caller
            // cancel the invocation.
            await cmdletInvoker.InvokeCmdletAsync(
                "SyncTemplate",
                new { TemplateInfo = templateInfo },
                cancellationToken).ConfigureAwait(false);
        }

        public static async Task SyncThemeAsync(this ICmdletInvoker cmdletInvoker, ThemeInfo themeInfo, CancellationToken cancellationToken)
        {
            // The same shape as SyncTemplateAsync, with the argument named ThemeInfo.
            await cmdletInvoker.InvokeCmdletAsync(
                "SyncTheme",
                new { ThemeInfo = themeInfo },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Expects the DownloadData produced by PrepareDownloadAsync and returns the invoker's
        /// SyncTemplatesStatus.
        /// </summary>
        public static async Task<SyncTemplatesStatus> SyncTemplatesAsync(this ICmdletInvoker cmdletInvoker, DownloadData downloadData, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<SyncTemplatesStatus>(
                "SyncTemplates",
                new { downloadData.HasDefaultTemplateChanged, downloadData.IsNewDefaultTemplate,
                    downloadData.TemplateList },
                cancellationToken).ConfigureAwait(false);
        }
        #endregion Sync Templates

        /// <summary>
        /// The domain id is sent as DomainId; compare DownloadSurveyResponseCodesAsync, which
        /// scopes the same kind of download by SurveyId.
        /// </summary>
        public static async Task DownloadResponseCodesAsync(this ICmdletInvoker cmdletInvoker, string domainId, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync(
                "DownloadResponseCodes",
                new { DomainId = domainId },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends no arguments; the bool result is whatever the invoker returns for
        /// UpdateEnabledFeatures, taken as is.
        /// </summary>
        public static async Task<bool> UpdateEnabledFeaturesAsync(this ICmdletInvoker cmdletInvoker,
            CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<bool>(
                "UpdateEnabledFeatures",
                cancellationToken
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the work package as a raw JObject, so callers read its fields by name rather
        /// than through a typed model.
        /// </summary>
        public static async Task<JObject> DownloadWorkPackageAsync(this ICmdletInvoker cmdletInvoker, string surveyId,
            CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<JObject>(
                "DownloadWorkPackage",
                new { SurveyId = surveyId },
                cancellationToken).ConfigureAwait(false);
        }

        public static async Task DownloadSurveyResponseCodesAsync(this ICmdletInvoker cmdletInvoker, string surveyId,
            CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("DownloadSurveyResponseCodes",
                new { SurveyId = surveyId },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The IsInitialLogon flag is the only input. The returned DownloadData is what
        /// SyncTemplatesAsync later takes.
        /// </summary>
        public static async Task<DownloadData> PrepareDownloadAsync(this ICmdletInvoker cmdletInvoker,
            bool isInitialLogon, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<DownloadData>(
                "PrepareDownload",
                new { IsInitialLogon = isInitialLogon },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the sequence of SurveyMediaFiles that DetermineSurveysMediaDownloadFilesAsync
        /// returns and sends it whole as SurveysList.
        /// </summary>
        public static async Task SyncSurveysAsync(this ICmdletInvoker cmdletInvoker, IEnumerable<SurveyMediaFiles> surveysList, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("SyncSurveys",
                new { SurveysList = surveysList },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The single-survey form of SyncSurveysAsync; UpdateIfExists is sent alongside the media
        /// set so the cmdlet can choose how to treat a survey already present.
        /// </summary>
        public static async Task SyncSurveyAsync(this ICmdletInvoker cmdletInvoker, SurveyMediaFiles surveyMediaFiles, bool updateIfExists, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("SyncSurvey",
                new { SurveyMediaFiles = surveyMediaFiles, UpdateIfExists = updateIfExists },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// NotifyService travels with the id, so one cmdlet handles both the local deletion and the
        /// choice of whether to notify.
        /// </summary>
        public static async Task DeleteSurveyAsync(this ICmdletInvoker cmdletInvoker, string surveyId, bool notifyService, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("DeleteSurvey",
                new { SurveyId = surveyId, NotifyService = notifyService },
                cancellationToken).ConfigureAwait(false);
        }

        #region Sync Surveys

        /// <summary>
        /// The cmdlet string is GetSurveys, not the method name, so searches for its handler must
        /// use that string.
        /// </summary>
        public static async Task<IEnumerable<SurveyInfo>> GetSurveysFromServerAsync(this ICmdletInvoker cmdletInvoker, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<IEnumerable<SurveyInfo>>("GetSurveys", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// It invokes the cmdlet GetSurvey with a SurveyId. The SurveyInfo result is the input type
        /// of the Determine…DownloadSize methods below.
        /// </summary>
        public static async Task<SurveyInfo> GetSurveyFromServerAsync(this ICmdletInvoker cmdletInvoker, string surveyId, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<SurveyInfo>(
                "GetSurvey",
                new { SurveyId = surveyId },
                cancellationToken).ConfigureAwait(false);

        }
        #endregion Sync Surveys

        #region Determine Download

        /// <summary>
        /// Returns server media as FileWithHash items, the type GetMediaToDownload takes as
        /// mediaOnServer.
        /// </summary>
        public static async Task<IEnumerable<FileWithHash>> GetSurveyMediaAsync(this ICmdletInvoker cmdletInvoker, string surveyId, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<IEnumerable<FileWithHash>>(
                    "GetSurveyMedia",
                    new { SurveyId = surveyId },
                    cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous, with no token; it returns names as strings, the type GetMediaToDownload
        /// takes as localMedia.
        /// </summary>
        public static IEnumerable<string> GetLocalMedia(this ICmdletInvoker cmdletInvoker, string surveyId, string path)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<string>>("GetLocalMedia",
                new { SurveyId = surveyId, Path = path });
        }

        /// <summary>
        /// Combines the server list, a local path, the local names and the survey id into one
        /// argument object. Deciding which files to fetch is left entirely to the cmdlet.
        /// </summary>
        public static IEnumerable<FileWithHash> GetMediaToDownload(this ICmdletInvoker cmdletInvoker,
            IEnumerable<FileWithHash> mediaOnServer, string localFilePath, IEnumerable<string> localMedia, string surveyId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<IEnumerable<FileWithHash>>("GetMediaToDownload",
                new { MediaOnServer = mediaOnServer, LocalFilePath = localFilePath, LocalMedia = localMedia, SurveyId = surveyId });
        }
        #endregion Determine Download

        /// <summary>
        /// Sends the full Survey object, such as the one DownloadSurveyDetailsAsync returns, not
        /// just its id.
        /// </summary>
        public static async Task SyncSamplingPointsAsync(this ICmdletInvoker cmdletInvoker, Survey survey, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("SyncSamplingPoints",
                new { Survey = survey }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Scoped to one sampling point of one survey, identified by the two id strings.
        /// </summary>
        public static async Task SyncSamplingPointAddressesAsync(this ICmdletInvoker cmdletInvoker, string surveyId, string samplingPointId, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("SyncSamplingPointAddresses",
                new { SurveyId = surveyId, SamplingPointId = samplingPointId }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The returned Survey is the type that SyncSamplingPointsAsync and StoreSurvey accept.
        /// </summary>
        public static async Task<Survey> DownloadSurveyDetailsAsync(this ICmdletInvoker cmdletInvoker, string surveyId,
            CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<Survey>("DownloadSurveyDetails",
                new { SurveyId = surveyId }, cancellationToken).ConfigureAwait(false);
        }

        public static async Task<IEnumerable<SurveySettingModel>> DownloadSurveySettingsAsync(
            this ICmdletInvoker cmdletInvoker, string surveyId, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<IEnumerable<SurveySettingModel>>(
                    "DownloadSurveySettings", new { SurveyId = surveyId }, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The MD5 string and access URI are forwarded untouched. The bool result comes straight
        /// from the invoker and is not interpreted here.
        /// </summary>
        public static async Task<bool> DownloadSurveyQuickCodeAsync(this ICmdletInvoker cmdletInvoker, string surveyId,
            string quickCodeMd5, string quickCodeAccessUri, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<bool>("DownloadSurveyQuickCode",
                new { SurveyId = surveyId, QuickCodeMd5 = quickCodeMd5, QuickCodeAccessUri = quickCodeAccessUri },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Mirrors DownloadSurveyQuickCodeAsync for the instructions PDF, with its own MD5 and URI
        /// argument names.
        /// </summary>
        public static async Task<bool> DownloadInstructionsPdfAsync(this ICmdletInvoker cmdletInvoker,
            string surveyId, string instructionsPdfMd5, string instructionsPdfAccessUri, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<bool>("DownloadInstructionsPdf",
                new { SurveyId = surveyId, InstructionsPdfMd5 = instructionsPdfMd5, InstructionsPdfAccessUri = instructionsPdfAccessUri },
                cancellationToken).ConfigureAwait(false);
        }

        public static async Task SyncSurveyMediaAsync(this ICmdletInvoker cmdletInvoker,
            SurveyMediaFiles surveyMediaFiles, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("SyncSurveyMedia",
                new { SurveyMediaFiles = surveyMediaFiles }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes the sampling points as a sequence together with the survey id, without
        /// enumerating it here.
        /// </summary>
        public static async Task SyncSamplingPointImagesAsync(this ICmdletInvoker cmdletInvoker, string surveyId,
            IEnumerable<SamplingPoint> samplingPoints, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("SyncSamplingPointImages",
                new { SurveyId = surveyId, SamplingPoints = samplingPoints }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// This and the Move/Delete helpers below are synchronous and take no token, so they cannot
        /// be cancelled from here and block until the invoker returns.
        /// </summary>
        public static void DeleteCapturedMediaForSurvey(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("DeleteCapturedMediaForSurvey",
                new { SurveyId = surveyId });
        }

        public static void MoveSurveyQuickCode(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("MoveSurveyQuickCode", new { SurveyId = surveyId });
        }

        public static void MoveInstructionsPdf(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("MoveInstructionsPdf", new { SurveyId = surveyId });
        }

        public static void DeleteInstructionsPdf(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("DeleteInstructionsPdf", new { SurveyId = surveyId });
        }

        /// <summary>
        /// Stores the whole Survey object, not only its id.
        /// </summary>
        public static void StoreSurvey(this ICmdletInvoker cmdletInvoker, Survey survey)
        {
            cmdletInvoker.InvokeCmdlet(
                "StoreSurvey",
                new { Survey = survey });
        }

        #region Sync prepare interviews

        /// <summary>
        /// The cmdlet string is InitializeViewsCache, which differs from the method name.
        /// StopInterviewsCacheAsync sends the matching StopViewsCache.
        /// </summary>
        public static async Task InitializeInterviewsCacheAsync(this ICmdletInvoker cmdletInvoker, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("InitializeViewsCache", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns an untyped JToken, so the result may be an object, an array or a scalar, and
        /// callers must check which.
        /// </summary>
        public static JToken GetAddressParaData(this ICmdletInvoker cmdletInvoker, string addressId,
            string samplingPointId, string surveyId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<JToken>("GetAddressParaData",
                new { AddressId = addressId, SamplingPointId = samplingPointId, SurveyId = surveyId });
        }

        /// <summary>
        /// StartInterviewType is sent as the enum value itself, alongside the survey and
        /// interviewer ids.
        /// </summary>
        public static void NavigateToInterview(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewerId,
            StartInterviewType startInterviewType)
        {
            cmdletInvoker.InvokeCmdlet("NavigateToInterview",
                new { SurveyId = surveyId, InterviewerId = interviewerId, StartInterviewType = startInterviewType });
        }

        /// <summary>
        /// Uses the same address, sampling point and survey triple as GetAddressParaData and
        /// StoreAddressParaData.
        /// </summary>
        public static void AddInterviewStartTimeToCurrentContact(this ICmdletInvoker cmdletInvoker, string addressId,
            string samplingPointId, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("AddInterviewStartTimeToCurrentContact",
                new { AddressId = addressId, SamplingPointId = samplingPointId, SurveyId = surveyId });
        }

        public static void StoreRecoveryDatesParaData(this ICmdletInvoker cmdletInvoker)
        {
            // Sends no arguments, so the cmdlet must find its own context.
            cmdletInvoker.InvokeCmdlet("StoreRecoveryDatesParaData");
        }

        /// <summary>
        /// The start context goes as an interface reference together with the resume flag.
        /// </summary>
        public static void SetupCurrentInterviewRepository(this ICmdletInvoker cmdletInvoker,
            IInterviewStartContext interviewStartContext, bool isInterviewingResuming)
        {
            cmdletInvoker.InvokeCmdlet("SetupCurrentInterviewRepository",
                new { InterviewStartContext = interviewStartContext, IsInterviewingResuming = isInterviewingResuming });
        }

        /// <summary>
        /// Counterpart of InitializeInterviewsCacheAsync; it sends the cmdlet StopViewsCache.
        /// </summary>
        public static async Task StopInterviewsCacheAsync(this ICmdletInvoker cmdletInvoker, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("StopViewsCache", cancellationToken).ConfigureAwait(false);
        }
        #endregion Sync prepare interviews

        #region Upload data
        /// <summary>
        /// This and the next three upload helpers send only their cmdlet name and the token.
        /// </summary>
        public static async Task UploadDatabaseAsync(this ICmdletInvoker cmdletInvoker,
            CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("UploadDatabase", cancellationToken).ConfigureAwait(false);
        }

        public static async Task UploadLogsAsync(this ICmdletInvoker cmdletInvoker,
            CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("UploadLogs", cancellationToken).ConfigureAwait(false);
        }

        public static async Task UploadUnexpectedErrorsAsync(this ICmdletInvoker cmdletInvoker,
            CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("UploadUnexpectedErrors", cancellationToken).ConfigureAwait(false);
        }

        public static async Task UploadDomainVaultFolderAsync(this ICmdletInvoker cmdletInvoker,
            CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("UploadDomainVaultFolder", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// IsIntermediate goes with the Address, and the result is returned as a plain string.
        /// </summary>
        public static string CreateResultForAddress(this ICmdletInvoker cmdletInvoker, Address address,
            bool isIntermediate)
        {
            return cmdletInvoker.InvokeCmdletWithResult<string>("CreateResultForAddress",
                new { Address = address, IsIntermediate = isIntermediate });
        }

        /// <summary>
        /// The dictionary keyed by string with bool values is forwarded unchanged as Interviews.
        /// </summary>
        public static async Task UploadCapturedMediaAsync(this ICmdletInvoker cmdletInvoker, string surveyId,
            IDictionary<string, bool> interviews, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("UploadCapturedMedia",
                new { SurveyId = surveyId, Interviews = interviews }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// SyncType is forwarded so one UploadSurvey cmdlet serves every sync type.
        /// </summary>
        public static async Task UploadSurveyAsync(this ICmdletInvoker cmdletInvoker, string surveyId, SyncType syncType, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("UploadSurvey",
                new { SurveyId = surveyId, SyncType = syncType }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Invokes GetFileSizeOfCapturedMedia, whose name differs from this method's, and returns
        /// the invoker's long unchanged.
        /// </summary>
        public static long GetSizeOfCapturedMediaToUpload(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>("GetFileSizeOfCapturedMedia",
                new { SurveyId = surveyId });
        }

        /// <summary>
        /// This and the following size getters are synchronous and argument-free, each returning
        /// the invoker's long as is.
        /// </summary>
        public static long GetSizeOfDomainVaultFolder(this ICmdletInvoker cmdletInvoker)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>("GetSizeOfDomainVaultFolder");
        }

        public static long GetFileSizeOfLogs(this ICmdletInvoker cmdletInvoker)
        {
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
        /// The four flags are forwarded separately, so the cmdlet sees every combination, for
        /// example includeAllData true together with includeOpenAnswerData false; how they interact
        /// is up to the cmdlet.
        /// </summary>
        public static JObject CreateInterviewData(this ICmdletInvoker cmdletInvoker,
            InterviewResult interviewResult,
            bool includeAllData,
            bool includeParaData,
            bool includeClosedAnswerData,
            bool includeOpenAnswerData)
        {
            return cmdletInvoker.InvokeCmdletWithResult<JObject>("CreateInterviewData",
                new
                {
                    InterviewResult = interviewResult,
                    IncludeAllData = includeAllData,
                    IncludeParaData = includeParaData,
                    IncludeClosedAnswerData = includeClosedAnswerData,
                    IncludeOpenAnswerData = includeOpenAnswerData
                });
        }

        #endregion Upload data

        #region Sync Work Package

        /// <summary>
        /// Returns the invoker's bool for the survey-wide counts.
        /// </summary>
        public static async Task<bool> DownloadSurveyCountsAsync(this ICmdletInvoker cmdletInvoker, string surveyId,
            CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<bool>("DownloadSurveyCounts",
                new { SurveyId = surveyId }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends survey and sampling point ids under the cmdlet DownloadSamplingPointCounts.
        /// </summary>
        public static async Task<bool> DownloadSamplingPointCountsAsync(this ICmdletInvoker cmdletInvoker,
            string surveyId, string samplingPointId, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<bool>("DownloadSamplingPointCounts",
                new { SurveyId = surveyId, SamplingPointId = samplingPointId }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Same parameters as DownloadSamplingPointCountsAsync but sent under the different cmdlet
        /// name DownloadSPCounts.
        /// </summary>
        public static async Task<bool> DownloadSPCountsAsync(this ICmdletInvoker cmdletInvoker, string surveyId,
            string samplingPointId, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<bool>("DownloadSPCounts",
                new { SurveyId = surveyId, SamplingPointId = samplingPointId }, cancellationToken).ConfigureAwait(false);
        }

        public static async Task<IEnumerable<SurveyMediaFiles>> DetermineSurveysMediaDownloadFilesAsync(
            this ICmdletInvoker cmdletInvoker, string surveyId, CancellationToken cancellationToken)
        {
            // Both branches of the conditional have the same anonymous type, so null is allowed.
            // For example, "" or null gives no argument object, while "abc" gives { SurveyId =
            // "abc" }. The invoker receives null rather than an empty SurveyId.
            var parameters = !string.IsNullOrEmpty(surveyId) ? new { SurveyId = surveyId } : null;
            return await cmdletInvoker.InvokeCmdletWithResultAsync<IEnumerable<SurveyMediaFiles>>(
                "DetermineSurveysMediaDownloadFiles", parameters, cancellationToken).ConfigureAwait(false);
        }

        public static async Task<long> DetermineTemplateDownloadSizeAsync(this ICmdletInvoker cmdletInvoker,
            CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<long>("DetermineTemplateDownloadSize",
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// It returns a Task despite lacking the Async suffix, so callers must await it to get the
        /// long.
        /// </summary>
        public static async Task<long> DetermineSamplingPointImageDownloadSize(this ICmdletInvoker cmdletInvoker,
            SurveyInfo surveyInfo, CancellationToken cancellationToken)
        {
            return await cmdletInvoker.InvokeCmdletWithResultAsync<long>(
                "DetermineSamplingPointImageDownloadSize",
                new { SurveyInfo = surveyInfo },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous, unlike the sampling point image estimate. It takes the whole SurveyInfo and
        /// returns the invoker's long.
        /// </summary>
        public static long DetermineQuickCodeDownloadSize(this ICmdletInvoker cmdletInvoker,
            SurveyInfo surveyInfo)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>(
                "DetermineQuickCodeDownloadSize",
                new { SurveyInfo = surveyInfo });
        }

        public static long DetermineInterviewerInstructionDownloadSize(this ICmdletInvoker cmdletInvoker,
            SurveyInfo surveyInfo)
        {
            return cmdletInvoker.InvokeCmdletWithResult<long>(
                "DetermineInterviewerInstructionDownloadSize",
                new { SurveyInfo = surveyInfo });
        }
        #endregion Sync Work Package

        /// <summary>
        /// Sign-in is asynchronous and cancellable, while SyncSignOut below is synchronous.
        /// </summary>
        public static async Task SyncSignInAsync(this ICmdletInvoker cmdletInvoker, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("SyncSignIn", cancellationToken).ConfigureAwait(false);
        }

        public static void SyncSignOut(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("SyncSignOut");
        }

        /// <summary>
        /// Records the result code with the survey id and the SyncType, all taken from the caller.
        /// </summary>
        public static void SaveSyncHistory(this ICmdletInvoker cmdletInvoker, string surveyId,
            Business.Models.SyncResultCode syncResult, SyncType syncType)
        {
            cmdletInvoker.InvokeCmdlet("SaveSyncHistory",
                new { SurveyId = surveyId, SyncResult = syncResult, SyncType = syncType });
        }

        public static void StopGlobalRecording(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("StopGlobalRecording");
        }

        /// <summary>
        /// Immediate is forwarded as a flag next to the orientation enum.
        /// </summary>
        public static void SetScreenOrientation(this ICmdletInvoker cmdletInvoker, InterviewOrientation orientation, bool immediate)
        {
            cmdletInvoker.InvokeCmdlet("SetScreenOrientation", new { Orientation = orientation, Immediate = immediate });
        }

        public static void StoreLocation(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId)
        {
            cmdletInvoker.InvokeCmdlet("StoreLocation", new { SurveyId = surveyId, InterviewId = interviewId });
        }

        public static void StoreParaData(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId)
        {
            cmdletInvoker.InvokeCmdlet("StoreParaData", new { SurveyId = surveyId, InterviewId = interviewId });
        }

        /// <summary>
        /// This and the neighbouring Store, Sign and Mark helpers share the SurveyId and
        /// InterviewId argument pair.
        /// </summary>
        public static void StoreSurveyETag(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId)
        {
            cmdletInvoker.InvokeCmdlet("StoreSurveyETag", new { SurveyId = surveyId, InterviewId = interviewId });
        }

        public static void SignInterviewResult(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId)
        {
            cmdletInvoker.InvokeCmdlet("SignInterviewResult", new { SurveyId = surveyId, InterviewId = interviewId });
        }

        public static void MarkInterviewResultAsUnmodified(this ICmdletInvoker cmdletInvoker, string surveyId, string interviewId)
        {
            cmdletInvoker.InvokeCmdlet("MarkInterviewResultAsUnmodified", new { SurveyId = surveyId, InterviewId = interviewId });
        }

        public static void CleanCurrentInterviewAndWebCache(this ICmdletInvoker cmdletInvoker)
        {
            cmdletInvoker.InvokeCmdlet("CleanCurrentInterviewAndWebCache");
        }

        /// <summary>
        /// All four ids are forwarded; none are checked for null or empty here.
        /// </summary>
        public static void DeleteOnGoingInterviewData(this ICmdletInvoker cmdletInvoker,
            string surveyId, string interviewId, string samplingPointId, string addressId)
        {
            cmdletInvoker.InvokeCmdlet("DeleteOnGoingInterviewData",
                new { SurveyId = surveyId, InterviewId = interviewId, SamplingPointId = samplingPointId, AddressId = addressId });
        }

        public static void KickoffAutoSync(this ICmdletInvoker cmdletInvoker, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("KickoffAutoSync", new { SurveyId = surveyId });
        }

        /// <summary>
        /// Sends the two outcome flags, IsSuspended and DataSaved, together with the four ids, so
        /// one cmdlet handles every way of leaving an interview.
        /// </summary>
        public static void NavigateFromInterview(this ICmdletInvoker cmdletInvoker,
            string surveyId, string interviewId, string addressId, string samplingPointId, bool isSuspended, bool dataSaved)
        {
            cmdletInvoker.InvokeCmdlet("NavigateFromInterview",
                new
                {
                    SurveyId = surveyId, InterviewId = interviewId, AddressId = addressId, SamplingPointId = samplingPointId,
                    IsSuspended = isSuspended, DataSaved = dataSaved
                });
        }

        public static void StoreAddressParaData(this ICmdletInvoker cmdletInvoker, string addressId,
            string samplingPointId, string surveyId)
        {
            cmdletInvoker.InvokeCmdlet("StoreAddressParaData",
                new { AddressId = addressId, SamplingPointId = samplingPointId, SurveyId = surveyId });
        }

        /// <summary>
        /// RequiredAccuracy is an int and LocationData a raw JObject; the bool result is the
        /// invoker's answer.
        /// </summary>
        public static bool ShowLocationValidationScreen(this ICmdletInvoker cmdletInvoker,
            bool requiresLocationValidation, int requiredAccuracy, JObject locationData)
        {
            return cmdletInvoker.InvokeCmdletWithResult<bool>("ShowLocationValidationScreen",
                new { RequiresLocationValidation = requiresLocationValidation, RequiredAccuracy = requiredAccuracy, LocationData = locationData });
        }

        /// <summary>
        /// This overload omits SurveyId from the argument object entirely, rather than sending it
        /// as null.
        /// </summary>
        public static async Task UpdateSyncStatusAsync(this ICmdletInvoker cmdletInvoker,
            SyncType syncType, bool isSuccessful, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("UpdateSyncStatus",
                new { SyncType = syncType, IsSuccessful = isSuccessful }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// This overload sends the same cmdlet name with SurveyId added, so the cmdlet can tell
        /// survey-scoped updates by whether that argument is present.
        /// </summary>
        public static async Task UpdateSyncStatusAsync(this ICmdletInvoker cmdletInvoker, SyncType syncType,
            string surveyId, bool isSuccessful, CancellationToken cancellationToken)
        {
            await cmdletInvoker.InvokeCmdletAsync("UpdateSyncStatus",
                new { SyncType = syncType, SurveyId = surveyId, IsSuccessful = isSuccessful }, cancellationToken).ConfigureAwait(false);
        }

    }
}

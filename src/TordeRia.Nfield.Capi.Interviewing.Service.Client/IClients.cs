namespace TordeRia.Nfield.Capi.Interviewing.Service.Client
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    // One interface per server resource, with the calls the app makes on it.

    public interface ISignInClient
    {
        Task<SignInResult> PostAsync(SignInModel model, CancellationToken cancellationToken);
    }

    public interface ISurveysClient
    {
        Task<ICollection<SurveyInfo>> GetAllAsync(CancellationToken cancellationToken);

        Task<SurveyDataModel> GetAsync(string surveyId, CancellationToken cancellationToken);

        /// <summary>
        /// Uploads interview results. requestId identifies the upload, so the server can tell a
        /// repeat from a new one.
        /// </summary>
        Task<FileResponse> SignedDataAsync(string requestId, string surveyId, IEnumerable<InterviewResult> interviewResults, CancellationToken cancellationToken);
    }

    public interface ISurveySettingsClient
    {
        Task<ICollection<SurveySettingModel>> GetAsync(string surveyId, CancellationToken cancellationToken);
    }

    public interface IResponseCodesClient
    {
        Task<ICollection<ResponseCodeModel>> GetAsync(CancellationToken cancellationToken);
    }

    public interface ISurveyResponseCodesClient
    {
        Task<ICollection<SurveyResponseCodeModel>> GetAsync(string surveyId, CancellationToken cancellationToken);
    }

    public interface ISurveyMediaClient
    {
        Task<ICollection<SurveyMediaFileModel>> ListAsync(string surveyId, CancellationToken cancellationToken);
    }

    public interface ITemplatesClient
    {
        Task<ICollection<TemplateInfo>> GetAsync(CancellationToken cancellationToken);
    }

    public interface IDefaultTemplateClient
    {
        Task<FileResponse> GetAsync(CancellationToken cancellationToken);
    }

    public interface IThemesClient
    {
        Task<FileResponse> GetAsync(string themeId, CancellationToken cancellationToken);
    }

    public interface IQuickCodeClient
    {
        Task<FileResponse> GetAsync(string surveyId, CancellationToken cancellationToken);
    }

    public interface IInterviewerInstructionsFileClient
    {
        Task<FileResponse> GetAsync(string surveyId, CancellationToken cancellationToken);
    }

    public interface IWorkPackageClient
    {
        Task<FileResponse> GetAsync(string surveyId, CancellationToken cancellationToken);
    }

    public interface ISamplingPointsClient
    {
        Task<FileResponse> GetAsync(string surveyId, CancellationToken cancellationToken);
    }

    public interface ISamplingPointImagesClient
    {
        /// <summary>
        /// Returns a zip of the images of the given sampling points; progress gets the byte count
        /// of each block read.
        /// </summary>
        Task<byte[]> GetAsync(string surveyId, IEnumerable<string> samplingPointIds, Action<long> progress, CancellationToken cancellationToken);
    }

    public interface IParaDataClient
    {
        Task<FileResponse> GetAddressesAsync(string surveyId, string samplingPointId, CancellationToken cancellationToken);
    }

    public interface IFeatureTogglesClient
    {
        Task<ICollection<string>> GetAsync(CancellationToken cancellationToken);
    }

    public interface IClientDbInfoClient
    {
        /// <summary>
        /// The body is the domain database key as a JSON string.
        /// </summary>
        Task<FileResponse> GetAsync(string databaseId);
    }

    public interface ISigningKeyClient
    {
        /// <summary>
        /// The body is the signing key as a JSON (base64) string.
        /// </summary>
        Task<FileResponse> GetSigningKeyAsync();
    }

    public interface ISyncStatusClient
    {
        Task<FileResponse> PostAsync(SyncType syncType, bool isSuccessful, CancellationToken cancellationToken);

        Task<FileResponse> SurveySyncStateAsync(string surveyId, SyncType syncType, bool isSuccessful, CancellationToken cancellationToken);
    }

    public interface ICapturedMediaClient
    {
        Task PostAsync(string surveyId, string interviewId, string originalFileName, string signature, string syncSessionId, string fileName, FileParameter file, CancellationToken cancellationToken);
    }

    public interface IVaultedFilesClient
    {
        Task PostAsync(string fileName, string clientInterviewerId, string domainId, string surveyId, string syncSessionId, FileParameter file, CancellationToken cancellationToken);
    }

    public interface IUnexpectedErrorsLogClient
    {
        Task PostAsync(string fileName, string clientInterviewerId, string domainId, string surveyId, string syncSessionId, FileParameter file, CancellationToken cancellationToken);
    }

    public interface ICapiClientLogClient
    {
        Task PostAsync(string fileName, string clientInterviewerId, string domainId, FileParameter file, CancellationToken cancellationToken);
    }

    public interface IRawClientDatabaseClient
    {
        Task PostAsync(string databaseId, FileParameter file, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Bound by the app; it makes no call on it.
    /// </summary>
    public interface IClientMasterDatabaseClient
    {
    }

    /// <summary>
    /// Bound by the app; it makes no call on it.
    /// </summary>
    public interface IAssignmentsClient
    {
    }
}

namespace TordeRia.Nfield.Capi.Interviewing.Service.Client
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    public class SignInClient : ClientBase, ISignInClient
    {
        public SignInClient(HttpClient httpClient) : base(httpClient) { }

        public Task<SignInResult> PostAsync(SignInModel model, CancellationToken cancellationToken)
        {
            return PostJsonAsync<SignInResult>("SignIn", model, cancellationToken);
        }
    }

    public class SurveysClient : ClientBase, ISurveysClient
    {
        public SurveysClient(HttpClient httpClient) : base(httpClient) { }

        public Task<ICollection<SurveyInfo>> GetAllAsync(CancellationToken cancellationToken)
        {
            return GetJsonAsync<ICollection<SurveyInfo>>("Surveys", cancellationToken);
        }

        public Task<SurveyDataModel> GetAsync(string surveyId, CancellationToken cancellationToken)
        {
            return GetJsonAsync<SurveyDataModel>("Surveys/" + Escape(surveyId), cancellationToken);
        }

        public Task<FileResponse> SignedDataAsync(string requestId, string surveyId, IEnumerable<InterviewResult> interviewResults, CancellationToken cancellationToken)
        {
            return PostJsonAsync(WithQuery("Surveys/SignedData", "requestId", requestId, "surveyId", surveyId), interviewResults, cancellationToken);
        }
    }

    public class SurveySettingsClient : ClientBase, ISurveySettingsClient
    {
        public SurveySettingsClient(HttpClient httpClient) : base(httpClient) { }

        public Task<ICollection<SurveySettingModel>> GetAsync(string surveyId, CancellationToken cancellationToken)
        {
            return GetJsonAsync<ICollection<SurveySettingModel>>("SurveySettings/" + Escape(surveyId), cancellationToken);
        }
    }

    public class ResponseCodesClient : ClientBase, IResponseCodesClient
    {
        public ResponseCodesClient(HttpClient httpClient) : base(httpClient) { }

        public Task<ICollection<ResponseCodeModel>> GetAsync(CancellationToken cancellationToken)
        {
            return GetJsonAsync<ICollection<ResponseCodeModel>>("ResponseCodes", cancellationToken);
        }
    }

    public class SurveyResponseCodesClient : ClientBase, ISurveyResponseCodesClient
    {
        public SurveyResponseCodesClient(HttpClient httpClient) : base(httpClient) { }

        public Task<ICollection<SurveyResponseCodeModel>> GetAsync(string surveyId, CancellationToken cancellationToken)
        {
            return GetJsonAsync<ICollection<SurveyResponseCodeModel>>("SurveyResponseCodes/" + Escape(surveyId), cancellationToken);
        }
    }

    public class SurveyMediaClient : ClientBase, ISurveyMediaClient
    {
        public SurveyMediaClient(HttpClient httpClient) : base(httpClient) { }

        public Task<ICollection<SurveyMediaFileModel>> ListAsync(string surveyId, CancellationToken cancellationToken)
        {
            return GetJsonAsync<ICollection<SurveyMediaFileModel>>("Survey/" + Escape(surveyId) + "/Media/List", cancellationToken);
        }
    }

    public class TemplatesClient : ClientBase, ITemplatesClient
    {
        public TemplatesClient(HttpClient httpClient) : base(httpClient) { }

        public Task<ICollection<TemplateInfo>> GetAsync(CancellationToken cancellationToken)
        {
            return GetJsonAsync<ICollection<TemplateInfo>>("Templates", cancellationToken);
        }
    }

    public class DefaultTemplateClient : ClientBase, IDefaultTemplateClient
    {
        public DefaultTemplateClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> GetAsync(CancellationToken cancellationToken)
        {
            return GetFileAsync("DefaultTemplate", cancellationToken);
        }
    }

    public class ThemesClient : ClientBase, IThemesClient
    {
        public ThemesClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> GetAsync(string themeId, CancellationToken cancellationToken)
        {
            return GetFileAsync("Themes/" + Escape(themeId), cancellationToken);
        }
    }

    public class QuickCodeClient : ClientBase, IQuickCodeClient
    {
        public QuickCodeClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> GetAsync(string surveyId, CancellationToken cancellationToken)
        {
            return GetFileAsync("QuickCode/" + Escape(surveyId), cancellationToken);
        }
    }

    public class InterviewerInstructionsFileClient : ClientBase, IInterviewerInstructionsFileClient
    {
        public InterviewerInstructionsFileClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> GetAsync(string surveyId, CancellationToken cancellationToken)
        {
            return GetFileAsync("InterviewerInstructionsFile/" + Escape(surveyId), cancellationToken);
        }
    }

    public class WorkPackageClient : ClientBase, IWorkPackageClient
    {
        public WorkPackageClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> GetAsync(string surveyId, CancellationToken cancellationToken)
        {
            return GetFileAsync("WorkPackage/" + Escape(surveyId), cancellationToken);
        }
    }

    public class SamplingPointsClient : ClientBase, ISamplingPointsClient
    {
        public SamplingPointsClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> GetAsync(string surveyId, CancellationToken cancellationToken)
        {
            return GetFileAsync("SamplingPoints/" + Escape(surveyId), cancellationToken);
        }
    }

    public class SamplingPointImagesClient : ClientBase, ISamplingPointImagesClient
    {
        public SamplingPointImagesClient(HttpClient httpClient) : base(httpClient) { }

        public async Task<byte[]> GetAsync(string surveyId, IEnumerable<string> samplingPointIds, Action<long> progress, CancellationToken cancellationToken)
        {
            // samplingPointIds%5B0%5D=a&samplingPointIds%5B1%5D=b: the ids as an indexed list; the
            // caller hands them in already URL-encoded.
            var query = string.Join("&", (samplingPointIds ?? Enumerable.Empty<string>()).Select((id, i) =>
                string.Format(CultureInfo.InvariantCulture, "samplingPointIds%5B{0}%5D={1}", i, id)));
            using (var response = await GetFileAsync("Survey/" + Escape(surveyId) + "/SamplingPointImages?" + query, cancellationToken).ConfigureAwait(false))
            using (var result = new MemoryStream())
            {
                var buffer = new byte[81920];
                int read;
                while ((read = await response.Stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    result.Write(buffer, 0, read);
                    progress?.Invoke(read);
                }

                return result.ToArray();
            }
        }
    }

    public class ParaDataClient : ClientBase, IParaDataClient
    {
        public ParaDataClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> GetAddressesAsync(string surveyId, string samplingPointId, CancellationToken cancellationToken)
        {
            return GetFileAsync("Survey/" + Escape(surveyId) + "/SamplingPoint/" + Escape(samplingPointId) + "/ParaData/GetAddresses", cancellationToken);
        }
    }

    public class FeatureTogglesClient : ClientBase, IFeatureTogglesClient
    {
        public FeatureTogglesClient(HttpClient httpClient) : base(httpClient) { }

        public Task<ICollection<string>> GetAsync(CancellationToken cancellationToken)
        {
            return GetJsonAsync<ICollection<string>>("FeatureToggles", cancellationToken);
        }
    }

    public class ClientDbInfoClient : ClientBase, IClientDbInfoClient
    {
        public ClientDbInfoClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> GetAsync(string databaseId)
        {
            return GetFileAsync("ClientDbInfo/" + Escape(databaseId), CancellationToken.None);
        }
    }

    public class SigningKeyClient : ClientBase, ISigningKeyClient
    {
        public SigningKeyClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> GetSigningKeyAsync()
        {
            return GetFileAsync("SigningKey", CancellationToken.None);
        }
    }

    public class SyncStatusClient : ClientBase, ISyncStatusClient
    {
        public SyncStatusClient(HttpClient httpClient) : base(httpClient) { }

        public Task<FileResponse> PostAsync(SyncType syncType, bool isSuccessful, CancellationToken cancellationToken)
        {
            return PostJsonAsync(WithQuery("SyncStatus", "syncType", syncType, "isSuccessful", isSuccessful), new object(), cancellationToken);
        }

        public Task<FileResponse> SurveySyncStateAsync(string surveyId, SyncType syncType, bool isSuccessful, CancellationToken cancellationToken)
        {
            return PostJsonAsync(WithQuery("Survey/" + Escape(surveyId) + "/SyncStatus/" + syncType + "/", "isSuccessful", isSuccessful), new object(), cancellationToken);
        }
    }

    public class CapturedMediaClient : ClientBase, ICapturedMediaClient
    {
        public CapturedMediaClient(HttpClient httpClient) : base(httpClient) { }

        public Task PostAsync(string surveyId, string interviewId, string originalFileName, string signature, string syncSessionId, string fileName, FileParameter file, CancellationToken cancellationToken)
        {
            return PostFileAsync(WithQuery("CapturedMedia/", "surveyId", surveyId, "interviewId", interviewId, "fileName", fileName,
                "originalFileName", originalFileName, "signature", signature, "syncSessionId", syncSessionId), file, cancellationToken);
        }
    }

    public class VaultedFilesClient : ClientBase, IVaultedFilesClient
    {
        public VaultedFilesClient(HttpClient httpClient) : base(httpClient) { }

        public Task PostAsync(string fileName, string clientInterviewerId, string domainId, string surveyId, string syncSessionId, FileParameter file, CancellationToken cancellationToken)
        {
            return PostFileAsync(WithQuery("VaultedFiles/", "domainId", domainId, "surveyId", surveyId, "clientInterviewerId", clientInterviewerId,
                "fileName", fileName, "syncSessionId", syncSessionId), file, cancellationToken);
        }
    }

    public class UnexpectedErrorsLogClient : ClientBase, IUnexpectedErrorsLogClient
    {
        public UnexpectedErrorsLogClient(HttpClient httpClient) : base(httpClient) { }

        public Task PostAsync(string fileName, string clientInterviewerId, string domainId, string surveyId, string syncSessionId, FileParameter file, CancellationToken cancellationToken)
        {
            return PostFileAsync(WithQuery("UnexpectedErrorsLog/", "domainId", domainId, "surveyId", surveyId, "clientInterviewerId", clientInterviewerId,
                "fileName", fileName, "syncSessionId", syncSessionId), file, cancellationToken);
        }
    }

    public class CapiClientLogClient : ClientBase, ICapiClientLogClient
    {
        public CapiClientLogClient(HttpClient httpClient) : base(httpClient) { }

        public Task PostAsync(string fileName, string clientInterviewerId, string domainId, FileParameter file, CancellationToken cancellationToken)
        {
            return PostFileAsync(WithQuery("CapiClientLog/", "domainId", domainId, "clientInterviewerId", clientInterviewerId, "fileName", fileName), file, cancellationToken);
        }
    }

    public class RawClientDatabaseClient : ClientBase, IRawClientDatabaseClient
    {
        public RawClientDatabaseClient(HttpClient httpClient) : base(httpClient) { }

        public Task PostAsync(string databaseId, FileParameter file, CancellationToken cancellationToken)
        {
            return PostFileAsync(WithQuery("RawClientDatabase", "databaseId", databaseId), file, cancellationToken);
        }
    }

    public class ClientMasterDatabaseClient : ClientBase, IClientMasterDatabaseClient
    {
        public ClientMasterDatabaseClient(HttpClient httpClient) : base(httpClient) { }
    }

    public class AssignmentsClient : ClientBase, IAssignmentsClient
    {
        public AssignmentsClient(HttpClient httpClient) : base(httpClient) { }
    }
}

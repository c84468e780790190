namespace TordeRia.Nfield.Capi.Interviewing.Service.Client
{
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The credentials posted to SignIn.
    /// </summary>
    public class SignInModel
    {
        public string DomainName { get; set; }

        public string DomainId { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string ClientVersion { get; set; }
    }

    /// <summary>
    /// Sent by its name, not its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SignInStatus
    {
        Success,
        InvalidCredentials,
        ClientTooOld,
        DomainInactive
    }

    /// <summary>
    /// The server's answer to SignIn. Status is null when the reply carried none.
    /// </summary>
    public class SignInResult
    {
        public SignInStatus? Status { get; set; }

        public string UserId { get; set; }

        public string DomainId { get; set; }

        public string SessionId { get; set; }

        public string InterviewerId { get; set; }

        public string DefaultTemplateHash { get; set; }

        public long DefaultTemplateSize { get; set; }

        public bool IsSupervisor { get; set; }
    }

    /// <summary>
    /// The keys a user gets from the server: the signing key and the domain database key.
    /// </summary>
    public enum KeyType
    {
        Signing,
        EncryptionKey
    }

    /// <summary>
    /// The kind of synchronization reported to the server and kept in the sync history, by name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SyncType
    {
        Full,
        Partial,
        Auto,
        Refresh,
        Surveys,
        None
    }

    /// <summary>
    /// One entry of the Surveys list.
    /// </summary>
    public class SurveyInfo
    {
        public string SurveyId { get; set; }

        public string DomainId { get; set; }

        public string SurveyName { get; set; }

        public string SurveyType { get; set; }

        public string QuickCodeMD5 { get; set; }

        public long QuickCodeSize { get; set; }

        public string InterviewerInstructionsMD5 { get; set; }

        public long InterviewerInstructionsSize { get; set; }
    }

    /// <summary>
    /// One survey in full, as Surveys/{surveyId} returns it.
    /// </summary>
    public class SurveyDataModel
    {
        public string SurveyId { get; set; }

        public string DomainId { get; set; }

        public string SurveyName { get; set; }

        public string QuotaTargetType { get; set; }

        public string QuickCodeMD5 { get; set; }

        public long QuickCodeSize { get; set; }

        public string QuickCodeAccessUrl { get; set; }

        public string InstructionsPdfMD5 { get; set; }

        public long InterviewerInstructionsSize { get; set; }

        public string InterviewerInstructionsPdfAccessUrl { get; set; }

        public ICollection<SurveyTranslationModel> Translations { get; set; }
    }

    public class SurveySettingModel
    {
        public string SurveyId { get; set; }

        public string Setting { get; set; }

        public string Value { get; set; }
    }

    public class SurveyTranslationModel
    {
        public string SurveyId { get; set; }

        public string LanguageName { get; set; }

        public string TranslationName { get; set; }

        public string TranslationText { get; set; }
    }

    /// <summary>
    /// A response code of the domain.
    /// </summary>
    public class ResponseCodeModel
    {
        public int Code { get; set; }

        public string Description { get; set; }

        public bool? IsDefinite { get; set; }

        public bool? IsSelectable { get; set; }

        public bool? AllowAppointment { get; set; }
    }

    /// <summary>
    /// A response code of one survey; it overrides the domain code with the same number.
    /// </summary>
    public class SurveyResponseCodeModel
    {
        public string SurveyId { get; set; }

        public int ResponseCode { get; set; }

        public string Description { get; set; }

        public bool? IsDefinite { get; set; }

        public bool? IsSelectable { get; set; }

        public bool? AllowAppointment { get; set; }
    }

    /// <summary>
    /// A page template on the server, with its themes.
    /// </summary>
    public class TemplateInfo
    {
        public string TemplateId { get; set; }

        public string TemplateName { get; set; }

        public string ContentMD5 { get; set; }

        public long FileSize { get; set; }

        public string TemplateRules { get; set; }

        public string SharedAccessUrl { get; set; }

        public ICollection<ThemeInfo> Themes { get; set; }
    }

    public class ThemeInfo
    {
        public string TemplateId { get; set; }

        public string ThemeId { get; set; }

        public string ThemeName { get; set; }

        public string ContentMD5 { get; set; }

        public long FileSize { get; set; }

        public string SharedAccessUrl { get; set; }
    }

    /// <summary>
    /// One media file of a survey, as Survey/{surveyId}/Media/List returns it.
    /// </summary>
    public class SurveyMediaFileModel
    {
        public string FileName { get; set; }

        public string ContentMD5 { get; set; }

        public long FileSize { get; set; }

        public string SharedAccessUrl { get; set; }
    }

    /// <summary>
    /// One interview as uploaded to Surveys/SignedData. The client builds it as JSON, so every
    /// field it holds is carried over as is.
    /// </summary>
    public class InterviewResult
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; } = new Dictionary<string, JToken>();
    }
}

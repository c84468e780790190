namespace TordeRia.Nfield.InterviewEngine
{
    using Newtonsoft.Json.Linq;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Interfaces to survey resources.
    /// </summary>
    public interface ISurvey : ILanguageLocalizationProvider
    {
        /// <summary>
        /// ISurvey extends ILanguageLocalizationProvider, so a survey localizes its own buttons and
        /// error messages.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// ETag is a long, the same type as IInterviewStateKey.SurveyETag and CreateQuestionnaire's
        /// eTag.
        /// </summary>
        long ETag { get; }

        string DomainId { get; }

        string ParentSurveyId { get; }

        TimeSpan InterviewSessionTimeout { get; }

        IQuestionnaire Questionnaire { get; }

        /// <summary>
        /// ErrorCode and ErrorMessage are settable, so a failure can be recorded on the survey
        /// itself.
        /// </summary>
        int ErrorCode { get; set; }

        string ErrorMessage { get; set; }

        void AddQuickCode(byte[] quickCodeData);

        void Load();

        /// <summary>
        /// Gives back the sample record of a case on online mode if the respondentKey is provided. 
        /// otherwise an empty list.
        /// </summary>
        /// <param name="interviewId"></param>
        /// <param name="respondentKey"></param>
        /// <param name="interviewType"></param>
        /// <returns></returns>
        Task<IEnumerable<KeyValuePair<string, string>>> GetSampleRecordAsync(
            string interviewId, 
            string respondentKey,
            SurveyLinkType interviewType,
            CancellationToken cancellationToken);

        /// <summary>
        /// Creates a sample record of a case on an interview session based on the respondentKey information.
        /// If there is no respondentKey informed it gives back an empty list. 
        /// </summary>
        /// <param name="interviewId"></param>
        /// <param name="respondentKey"></param>
        /// <param name="interviewType"></param>
        /// <returns></returns>
        Task<IEnumerable<KeyValuePair<string, string>>> CreateSampleRecordAsync(
            string interviewId,
            string respondentKey,
            SurveyLinkType interviewType,
            CancellationToken cancellationToken);


        /// <summary>
        /// reason is a plain int, unlike EndWithReason's SystemResponseCode; casting keeps the
        /// numeric code, e.g. Successful becomes 18.
        /// </summary>
        Task StoreDataCapiAsync(string interviewId, int interviewNumber, IInterviewAnswerData interviewAnswerData, IEnumerable<KeyValuePair<string, string>> changesToSampleRecord, int reason, IEnumerable<string> referencedRecordings, string lastRuntimeId, CancellationToken cancellationToken);

        bool IsInterviewAutomatedStoringEnabled();

        /// <summary>
        /// Temporary CAPI data is stored as IResumeData and paired with
        /// DeleteTempCapiInterviewDataAsync.
        /// </summary>
        Task StoreTempCapiInterviewDataAsync(IResumeData interviewResumeData, CancellationToken cancellationToken);

        Task DeleteTempCapiInterviewDataAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Store online interview data.
        /// </summary>
        Task StoreDataOnlineAsync(StorableOnlineInterviewData storableData, CancellationToken cancellationToken);

        Task StoreAuditLogAsync(AuditLogEntry auditLogEntry, CancellationToken cancellationToken);

        /// <summary>
        /// interviewNumber is an int, separate from the string interview id.
        /// </summary>
        Task StoreParaDataAsync(JObject paraData, int interviewNumber, CancellationToken cancellationToken);

        InterviewChannel Channel { get; }

        InterviewOrientation DefaultOrientation { set; get; }

        string Relocation(string relocationId, IEnumerable<KeyValuePair<string, string>> sampleRecord);

        /// <summary>
        /// Add to the language key (with ID) the new translation (language translation).
        /// </summary>
        /// <param name="language"></param>
        /// <param name="id"></param>
        /// <param name="translation"></param>
        void AddTranslation(string language, string id, string translation);

        string UnavailableButtonsDefinition { get; }

        IEnumerable<MediaFileLink> MediaFileLinks { get; }

        string QuotaStructure { get; }

        /// <summary>
        /// QuotaVersion also appears on IInterviewContext.
        /// </summary>
        string QuotaVersion { get; }

        bool AllowOnlyKnownRespondents { get; }
    }
}

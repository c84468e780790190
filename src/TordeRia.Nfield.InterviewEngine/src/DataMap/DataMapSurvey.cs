/*
 * Stands in as the survey for an interview that is run only to generate a data map.
 * DataMapGenerator sets Id, ETag and Questionnaire before the interview is initialized. Of the
 * remaining members, the channel, orientation, unavailable-button definition, localization and
 * relocation return values without throwing, and localized buttons and error messages fall back to
 * their default texts whatever the language or link type. Most other members throw
 * NotImplementedException, so a data-map run must not reach storage, sample-record, quota, media
 * or translation paths.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.DataMap
{
    internal class DataMapSurvey : ISurvey, ILanguageLocalizationProvider
    {
        public string Id { get; set; }

        public long ETag { get; set; }

        /// <summary>
        /// Settable, but DataMapGenerator does not assign it, so it stays null there.
        /// </summary>
        public string DomainId { get; set; }

        public TimeSpan InterviewSessionTimeout => throw new NotImplementedException();

        /// <summary>
        /// Has neither a setter nor an initializer, so it is always null.
        /// </summary>
        public string ParentSurveyId { get; }

        public IQuestionnaire Questionnaire { get; set; }

        public int ErrorCode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public string ErrorMessage { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public InterviewChannel Channel => InterviewChannel.Unknown;

        /// <summary>
        /// Keeps the enum's default value unless a caller sets it; DataMapGenerator does not.
        /// </summary>
        public InterviewOrientation DefaultOrientation { get; set; }

        public string UnavailableButtonsDefinition => string.Empty;

        public IEnumerable<MediaFileLink> MediaFileLinks => throw new NotImplementedException();

        public string QuotaStructure => throw new NotImplementedException();

        public string QuotaVersion => throw new NotImplementedException();

        public bool AllowOnlyKnownRespondents => throw new NotImplementedException();

        /// <summary>
        /// Quick code cannot be added here; the questionnaire is built by the engine's
        /// questionnaire factory and assigned through Questionnaire.
        /// </summary>
        public void AddQuickCode(byte[] quickCodeData)
        {
            throw new NotImplementedException();
        }

        public void AddTranslation(string language, string id, string translation)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sample records are not available; DataMapGenerator instead gives each non-array
        /// sample-data variable an interview-dependent value directly.
        /// </summary>
        public Task<IEnumerable<KeyValuePair<string, string>>> CreateSampleRecordAsync(
            string interviewId,
            string respondentKey,
            SurveyLinkType interviewType,
            CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task DeleteTempCapiInterviewDataAsync(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores language and link type: the result carries the definition's name and default
        /// text, so a button whose default text is "Next" reads "Next" in every language.
        /// </summary>
        public Button GetLocalizedButton(ButtonDefinition button, string language, SurveyLinkType linkType)
        {
            return new Button { Name = button.Name, Text = button.DefaultText };
        }

        /// <summary>
        /// Same fallback for error messages: the id and the default message format are copied
        /// unchanged.
        /// </summary>
        public ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage, string language, SurveyLinkType linkType)
        {
            return new ErrorMessage { Id = errorMessage.Id, MessageFormat = errorMessage.DefaultMessageFormat };
        }

        public Task<IEnumerable<KeyValuePair<string, string>>> GetSampleRecordAsync(
            string interviewId,
            string respondentKey,
            SurveyLinkType interviewType,
            CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public bool IsInterviewAutomatedStoringEnabled()
        {
            throw new NotImplementedException();
        }

        public void Load()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns an empty string for any relocation id and sample record instead of throwing.
        /// </summary>
        public string Relocation(string relocationId, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            return string.Empty;
        }

        /// <summary>
        /// This and the storing methods below throw, so nothing from a data-map run is persisted
        /// through this survey.
        /// </summary>
        public Task StoreAuditLogAsync(AuditLogEntry auditLogEntry, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task StoreDataCapiAsync(
            string interviewId,
            int interviewNumber,
            IInterviewAnswerData interviewAnswerData,
            IEnumerable<KeyValuePair<string, string>> changesToSampleRecord,
            int reason,
            IEnumerable<string> referencedRecordings,
            string lastRuntimeId,
            CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task StoreDataOnlineAsync(StorableOnlineInterviewData storableData, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task StoreParaDataAsync(JObject paraData, int interviewNumber, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task StoreTempCapiInterviewDataAsync(IResumeData interviewResumeData, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Serves the interview engine as the survey for offline CAPI interviews. Its questionnaire is
 * built from quick code bytes, which arrive in chunks through AddQuickCode and are compiled by
 * Load. Sample records, resume data and finished results go through the current interview
 * repository. Temporary data goes through the interview writer, and audit logs through their own
 * repository. Buttons and error messages are localized from an in-memory translation table filled
 * by AddTranslation. Members that only make sense for online surveys return fixed empty values or
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Logging;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.Models;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Media;
using Serilog;
using System.Threading;
using ILogger = Serilog.ILogger;
using InterviewResult = TordeRia.Nfield.Models.InterviewResult;
using SurveyLinkType = TordeRia.Nfield.SurveyLinkType;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(ISurvey))]
    class Survey : DisposableObject, ISurvey, ILanguageLocalizationProvider
    {
        private readonly ILogger _log;
        private readonly IRawInterviewResultRepository _rawInterviewResultRepository;
        private readonly IJsonConverter _jsonConverter;
        private readonly ICapturedMediaFileCleaner _capturedMediaFileCleaner;
        private readonly IEngine _engine;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IInterviewWriter _interviewWriter;
        private readonly ISurveyAuditLogsRepository _surveyAuditLogsRepository;
         /// <summary>
         /// Null until the first AddQuickCode call, and set back to null once Load has consumed it.
         /// </summary>
         internal Stream QuickCodeStream;
        /// <summary>
        /// Maps a language to its key-to-text table. Language names match without regard to case,
        /// but the inner tables created in AddTranslation compare keys with the default,
        /// case-sensitive comparer. The "Default" language is the fallback for every other
        /// language.
        /// </summary>
        internal readonly IDictionary<string, IDictionary<string, string>> Translations = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public Survey(
            string surveyId,
            IEngine engine,
            ICurrentInterviewRepository currentInterviewRepository,
            ILogger log,
            IRawInterviewResultRepository rawInterviewResultRepository,
            IJsonConverter jsonConverter,
            ICapturedMediaFileCleaner capturedMediaFileCleaner,
            IInterviewWriter interviewWriter,
            ISurveyAuditLogsRepository surveyAuditLogsRepository)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");
            Ensure.ArgumentNotNull(engine, "engine");
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(rawInterviewResultRepository, "rawInterviewResultRepository");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(capturedMediaFileCleaner, "capturedMediaFileCleaner");
            Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
            this.Id = surveyId;
            this._engine = engine;
            this._currentInterviewRepository = currentInterviewRepository;
            this._log = log.ForContext(GetType());
            this._rawInterviewResultRepository = rawInterviewResultRepository;
            this._jsonConverter = jsonConverter;
            this._capturedMediaFileCleaner = capturedMediaFileCleaner;
            this._interviewWriter = interviewWriter;
            this._surveyAuditLogsRepository = surveyAuditLogsRepository;
        }

        public string Id { get; }

        public long ETag { get; set; }

        public string DomainId => string.Empty;

        public string ParentSurveyId => null;

        public string QuotaVersion => null;

        public bool AllowOnlyKnownRespondents => false;

        public TimeSpan InterviewSessionTimeout => throw new NotSupportedException();

        public IQuestionnaire Questionnaire { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Chunks are appended at the current position, so they must arrive in file order. Several
        /// calls build one continuous stream.
        /// </summary>
        public void AddQuickCode(byte[] quickCodeData)
        {
            Ensure.ArgumentNotNull(quickCodeData, "quickCodeData");

            if (QuickCodeStream == null)
            {
                QuickCodeStream = new MemoryStream();
            }

            QuickCodeStream.Write(quickCodeData, 0, quickCodeData.Length);
        }

        /// <summary>
        /// Does nothing when no quick code was added. Afterwards the stream is disposed and
        /// cleared, so a second Load is a no-op and the next AddQuickCode starts a fresh stream.
        /// </summary>
        public void Load()
        {
            if (QuickCodeStream == null) return;
            LoadFromStream(QuickCodeStream);
            QuickCodeStream.Dispose();
            QuickCodeStream = null;
        }

        public void LoadFromStream(Stream stream)
        {
            Ensure.ArgumentNotNull(stream, "stream");
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // AddQuickCode leaves the position at the end. Without rewinding, the questionnaire
            // would read from the end of the stream and get no quick code bytes.
            stream.Position = 0;
            // Every load builds a new questionnaire and replaces the previous one.
            Questionnaire = _engine.QuestionnaireFactory.CreateQuestionnaire();
            Questionnaire.LoadFrom(stream);
            stopWatch.Stop();
            _log.WithCustomProperty("ElapsedMilliseconds", stopWatch.ElapsedMilliseconds).Verbose("Quickcode successfully loaded");
        }

        public Task<IEnumerable<KeyValuePair<string, string>>> GetSampleRecordAsync(string interviewId, string respondentKey, SurveyLinkType interviewType, CancellationToken cancellationToken)
        {
            return Task.FromResult(GetSampleRecord(respondentKey));
        }

        /// <summary>
        /// Entries are written in a fixed order, and a later write to the same key replaces the
        /// earlier value. For a test interview, TTAvailabilityCode starts as "10". Address sample
        /// data can then overwrite it, and a quota variable with the same key overwrites both.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> GetSampleRecord(string respondentKey)
        {
            Unused.Parameter(respondentKey);

            var sampleRecord = new Dictionary<string, string>();
            if (_currentInterviewRepository.IsTest)
            {
                sampleRecord["TTAvailabilityCode"] = "10";
            }

            foreach (var kvp in _currentInterviewRepository.AddressSampleData)
            {
                _log.WithCustomProperty("AddressSampleDataKey", kvp.Key)
                    .WithCustomProperty("AddressSampleDataValue", kvp.Value)
                    .Debug("Adding the sample variable");
                sampleRecord[kvp.Key] = kvp.Value;
            }

            foreach (var kvp in _currentInterviewRepository.QuotaVariables)
            {
                _log.WithCustomProperty("QuotaVariableKey", kvp.Key)
                    .WithCustomProperty("QuotaVariableValue", kvp.Value)
                    .Debug("Adding the sample variable");
                sampleRecord[kvp.Key] = kvp.Value;
            }

            return sampleRecord;
        }

        /// <summary>
        /// Creating a record gives the same result as reading one, because the record is always
        /// assembled from the current interview repository.
        /// </summary>
        public Task<IEnumerable<KeyValuePair<string, string>>> CreateSampleRecordAsync(string interviewId, string respondentKey, SurveyLinkType interviewType, CancellationToken cancellationToken)
        {
            return this.GetSampleRecordAsync(interviewId, respondentKey, interviewType, cancellationToken);
        }

        /// <summary>
        /// The repository holds the resume data of the one current interview, so the id is not
        /// needed.
        /// </summary>
        public byte[] GetResumeData(int sampleRecordId)
        {
            Unused.Parameter(sampleRecordId);
            return _currentInterviewRepository.GetResumeData();
        }

        public bool IsInterviewAutomatedStoringEnabled()
        {
            return _interviewWriter.IsInterviewAutomatedStoringEnabled;
        }

        /// <summary>
        /// A null resume data is silently ignored. The temporary record combines the serialized
        /// resume data with the interview's address, sampling point, survey and test flags from the
        /// repository.
        /// </summary>
        public async Task StoreTempCapiInterviewDataAsync(IResumeData interviewResumeData, CancellationToken cancellationToken)
        {
            if (interviewResumeData == null)
            {
                return;
            }

            var tempData = new InterviewTempData()
            {
                ResumeData = interviewResumeData.Serialize(),
                AddressId = _currentInterviewRepository.AddressId,
                SamplingPointId = _currentInterviewRepository.SamplingPointId,
                SurveyId = _currentInterviewRepository.SurveyId,
                HasWorkPackage = _currentInterviewRepository.HasWorkPackage,
                IsTest = _currentInterviewRepository.IsTest
            };

            if (_currentInterviewRepository.QuotaLevels != null)
            {
                // Quota levels are stored as a JSON array and flattened with semicolons, so
                // ["A","B"] is stored as "A;B".
                var quotaLevels = JArray.Parse(_currentInterviewRepository.QuotaLevels);
                tempData.QuotaLevels = string.Join(";", quotaLevels);
            }

            await _interviewWriter.StoreTempCapiInterviewDataAsync(tempData.Serialize());
        }

        public Task DeleteTempCapiInterviewDataAsync(CancellationToken cancellationToken)
        {
            _interviewWriter.DeleteCurrentInterviewerTempInterviewData();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the result from the decoded answer data. A JSON copy of it is logged to the raw
        /// result repository before the result is stored with the sample record. Only after storing
        /// are this interview's media files cleaned, keeping those listed in referencedRecordings.
        /// </summary>
        public Task StoreDataCapiAsync(
            string interviewId,
            int interviewNumber,
            IInterviewAnswerData interviewAnswerData,
            IEnumerable<KeyValuePair<string, string>> sampleRecord,
            int reason,
            IEnumerable<string> referencedRecordings,
            string lastRuntimeId,
            CancellationToken cancellationToken)
        {
            Unused.Parameter(interviewNumber);
            Ensure.ArgumentNotNull(interviewAnswerData, "interviewAnswerData");

            var closedAnswerData = AnswerDataToString(interviewAnswerData.ClosedAnswerData);
            var openEndedAnswerData = AnswerDataToString(interviewAnswerData.OpenEndedAnswerData);

            var interviewResult = new InterviewResult
            {
                SurveyId = this.Id,
                InterviewId = interviewId,
                Reason = reason,
                ClosedAnswerData = closedAnswerData,
                OpenEndedAnswerData = openEndedAnswerData,
                ResumeData = interviewAnswerData.ResumeData.ToArray(),
                InterviewerId = closedAnswerData.Substring(20, 8)
            };
            _log.WithCustomProperty(("SurveyId"), this.Id)
                .WithCustomProperty("InterviewId", interviewId)
                .WithCustomProperty("OpenAnswerData", openEndedAnswerData)
                .Debug("Storing data");
            LogInterviewData(interviewResult);
            
            _currentInterviewRepository.StoreData(interviewResult, sampleRecord, lastRuntimeId);
            _capturedMediaFileCleaner.CleanInterviewFilesExcept(Id, interviewId, referencedRecordings);
            return Task.CompletedTask;
        }

        public Task StoreDataOnlineAsync(StorableOnlineInterviewData storableData, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }


        public InterviewChannel Channel => InterviewChannel.Capi;


        public InterviewOrientation DefaultOrientation { get; set; }


        /// <summary>
        /// CAPI interviews have no relocation target, so there is nothing to return.
        /// </summary>
        public string Relocation(string relocationId, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            return null;
        }

        /// <summary>
        /// The language table is created on first use. Adding the same id again for a language
        /// overwrites the earlier text.
        /// </summary>
        public void AddTranslation(string language, string id, string translation)
        {
            IDictionary<string, string> translations;
            if (!Translations.TryGetValue(language, out translations))
            {
                translations = new Dictionary<string, string>();
                Translations[language] = translations;
            }
                
            translations[id] = translation;
        }

        public string UnavailableButtonsDefinition => string.Empty;

        public IEnumerable<MediaFileLink> MediaFileLinks => throw new NotSupportedException();

        public string QuotaStructure { get; }

        /// <summary>
        /// The translation key is "Button" followed by the button formatted as text. A button that
        /// formats as "Next" is therefore looked up as "ButtonNext".
        /// </summary>
        public Button GetLocalizedButton(ButtonDefinition button, string language, SurveyLinkType linkType)
        {
            Unused.Parameter(linkType);
            Ensure.ArgumentNotNull(button, "button");
            var key = string.Format(CultureInfo.InvariantCulture, "Button{0}", button);
            return new Button
            {
                Name = (string)button,
                Text = GetTranslatedText(language, key, button.DefaultText)
            };
        }

        /// <summary>
        /// Error messages use their own Id as the translation key.
        /// </summary>
        public ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage, string language,
            SurveyLinkType linkType)
        {
            Unused.Parameter(linkType);
            Ensure.ArgumentNotNull(errorMessage, "errorMessage");

            return new ErrorMessage
            {
                Id = errorMessage.Id,
                MessageFormat = GetTranslatedText(language, errorMessage.Id, errorMessage.DefaultMessageFormat)
            };
        }

        /// <summary>
        /// Looks up the requested language first, then the "Default" language, then the built-in
        /// text. For example, "fr" without the key falls back to the "Default" table, and then to
        /// defaultText if that table has no entry either.
        /// </summary>
        private string GetTranslatedText(string language, string key, string defaultText)
        {
            IDictionary<string, string> translations;
            string translation;
            // A questionnaire that sets no language asks with none: the default texts apply.
            if (language != null && Translations.TryGetValue(language, out translations) &&
                translations.TryGetValue(key, out translation))
            {
                return translation;
            }
            return GetDefaultLanguageText(key, defaultText);
        }

        private string GetDefaultLanguageText(string key, string defaultText)
        {
            string defaultLanguageText = null;
            IDictionary<string, string> defaultLanguageTranslations;
            if (Translations.TryGetValue("Default", out defaultLanguageTranslations))
            {
                defaultLanguageTranslations.TryGetValue(key, out defaultLanguageText);
            }
            return defaultLanguageText ?? defaultText;
        }

        /// <summary>
        /// Each byte array is decoded as UTF-16 little-endian text (Encoding.Unicode), and the
        /// pieces are joined by line breaks. Chunks "A" and "B" give "A", a line break, "B", and an
        /// empty sequence gives an empty string.
        /// </summary>
        private static string AnswerDataToString(IEnumerable<byte[]> answerData)
        {
            Ensure.ArgumentNotNull(answerData, "answerData");

            var result = new StringBuilder();
            foreach (var data in answerData)
            {
                if (result.Length > 0)
                {
                    result.AppendLine();
                }
                result.Append(Encoding.Unicode.GetString(data));
            }
            return result.ToString();
        }

        /// <summary>
        /// Keeps a JSON copy of the whole result, tagged with the interviewer id and the UTC time
        /// of logging.
        /// </summary>
        private void LogInterviewData(InterviewResult intervewResult)
        {
            var dataAsJsonString = _jsonConverter.SerializeObject(intervewResult);
            var rawResultlog = new RawInterviewResult
            {
                InterviewerId = intervewResult.InterviewerId,
                LogTime = DateTime.UtcNow,
                Data = dataAsJsonString
            };
           _rawInterviewResultRepository.AddResultLog(rawResultlog);
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "QuickCodeStream", Justification = "FxCop doesn't recognize the Elvis operator")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                QuickCodeStream?.Dispose();
            }
            base.Dispose(disposing);
        }

        public Task StoreParaDataAsync(JObject paraData, int interviewNumber, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each audit log entry of the interview becomes a row of the survey's audit log, which the
        /// interview result carries at upload.
        /// </summary>
        public Task StoreAuditLogAsync(AuditLogEntry auditLogEntry, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(auditLogEntry, "auditLogEntry");
            // Each entry is stored under this survey's id and the entry's interview id, with the
            // question and navigation fields copied as they are.
            _surveyAuditLogsRepository.StoreSurveyAuditLog(new SurveyAuditLog(Id, auditLogEntry.InterviewId)
            {
                QuestionId = auditLogEntry.QuestionId,
                QuestionType = auditLogEntry.QuestionType,
                QuestionVariable = auditLogEntry.QuestionVariable,
                SequentialOrder = auditLogEntry.SequentialOrder,
                ElapsedTime = auditLogEntry.ElapsedTime,
                NavigationAction = auditLogEntry.NavigationAction,
                ActionDateTime = auditLogEntry.ActionDateTime
            });
            return Task.CompletedTask;
        }
    }
}

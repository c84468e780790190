/*
 * Holds one survey's questionnaire and per-survey settings, and moves interview data to and from
 * the current interview repository. QuickCode bytes arrive in chunks through AddQuickCode and are
 * buffered in QuickCodeStream. They become a questionnaire only when Load or LoadFromStream runs.
 * Relocation URLs and translations are filled by AddRelocation and AddTranslation and read later
 * by Relocation and by the localized button and error-message lookups. Those lookups fall back
 * from the requested language to a "Default" language and then to built-in text. Sample records,
 * resume data, the test flag and finished interview results go through the repository.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Android.OS;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield;
    using TordeRia.Nfield.InterviewEngine;
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Repositories;

    /// <summary>
    /// The survey.
    /// </summary>
    [Binding(typeof(ISurvey))]
    internal class Survey : TordeRia.DisposableObject, ISurvey, ILanguageLocalizationProvider
    {
        /// <summary>
        /// The log.
        /// </summary>
        private readonly IActionsLog _log;

        /// <summary>
        /// The questionnaire factory.
        /// </summary>
        private readonly TordeRia.Nfield.InterviewEngine.QuickCode.IQuestionnaireFactory _questionnaireFactory;

        /// <summary>
        /// The stream reader factory.
        /// </summary>
        private readonly System.IO.IStreamReaderFactory _streamReaderFactory;

        private readonly ICurrentInterviewRepository _currentInterviewRepository;

        /// <summary>
        /// The quick code stream.
        /// </summary>
        internal Stream QuickCodeStream;

        /// <summary>
        /// Starts empty, so UnavailableButtonsDefinition reads as an empty string before anything
        /// is set.
        /// </summary>
        private string[] _unavailableButtons = new string[] { };
        /// <summary>
        /// Relocation locations keyed by id with the default case-sensitive comparer.
        /// </summary>
        internal readonly IDictionary<string, string> Relocations = new Dictionary<string, string>();
        /// <summary>
        /// Language keys are compared ignoring case, so "NL" finds "nl"; the inner dictionaries
        /// keyed by text id use the default case-sensitive comparer.
        /// </summary>
        internal readonly IDictionary<string, IDictionary<string, string>> Translations = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Survey"/> class.
        /// </summary>
        /// <param name="questionnaireFactory">The questionnaire factory.</param>
        /// <param name="streamReaderFactory">The stream reader factory.</param>
        /// <param name="currentInterviewRepository">Current Interview Repository</param>
        /// <param name="log">The log.</param>
        public Survey(TordeRia.Nfield.InterviewEngine.QuickCode.IQuestionnaireFactory questionnaireFactory, System.IO.IStreamReaderFactory streamReaderFactory, ICurrentInterviewRepository currentInterviewRepository, IActionsLog log)
        {
            TordeRia.Ensure.ArgumentNotNull(questionnaireFactory, "questionnaireFactory");
            TordeRia.Ensure.ArgumentNotNull(streamReaderFactory, "streamReaderFactory");
            TordeRia.Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            TordeRia.Ensure.ArgumentNotNull(log, "log");

            this._questionnaireFactory = questionnaireFactory;
            this._streamReaderFactory = streamReaderFactory;
            this._currentInterviewRepository = currentInterviewRepository;
            this._log = log.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Gets or sets the id value.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the domainId value.
        /// </summary>
        public string DomainId { get; set; }

        /// <summary>
        /// Gets or sets the questionnaire.
        /// </summary>
        /// <value>
        /// The questionnaire.
        /// </value>
        public IQuestionnaire Questionnaire { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Adds the QuickCode.
        /// </summary>
        /// <param name="quickCodeData">The quick code data.</param>
        public void AddQuickCode(byte[] quickCodeData)
        {
            TordeRia.Ensure.ArgumentNotNull(quickCodeData, "quickCodeData");

            // The first chunk creates the buffer, and later chunks are written at the current
            // position. That position stays at the end after each write, so chunks are kept in
            // arrival order.
            if (this.QuickCodeStream == null)
            {
                this.QuickCodeStream = new MemoryStream();
            }

            this.QuickCodeStream.Write(quickCodeData, 0, quickCodeData.Length);
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        public void Load()
        {
            // With nothing buffered, Load does nothing and leaves any existing Questionnaire in
            // place.
            if (this.QuickCodeStream == null)
            {
                return;
            }

            this.LoadFromStream(this.QuickCodeStream);
            // Disposing and clearing the buffer means the next AddQuickCode starts a fresh stream
            // instead of appending to data already loaded, and Dispose later finds nothing to
            // release.
            this.QuickCodeStream.Dispose();
            this.QuickCodeStream = null;
        }

        /// <summary>
        /// Loads the questionnaire of the survey from the specified stream.
        /// </summary>
        /// <param name="stream">The stream containing quickcodedata.</param>
        public void LoadFromStream(Stream stream)
        {
            TordeRia.Ensure.ArgumentNotNull(stream, "stream");

            var sw = new Stopwatch();
            sw.Start();

            // Buffered writes leave the position at the end of the data; without rewinding, the
            // reader would start past the last byte.
            stream.Position = 0;

            using (var reader = this._streamReaderFactory.CreateReader(stream))
            {
                // Every call creates a new questionnaire and replaces the previous one.
                this.Questionnaire = this._questionnaireFactory.CreateQuestionnaire();
                this.Questionnaire.LoadFrom(reader);
            }

            sw.Stop();
            this._log.Info("Quickcode successfully loaded in {0}ms", sw.ElapsedMilliseconds);
        }

        public IEnumerable<KeyValuePair<string, string>> GetSampleRecord(string respondentKey)
        {
            var result = new Dictionary<string, string>();
            // Test interviews get TTAvailabilityCode "10" first; a quota variable with the same
            // key overwrites it because it is assigned later.
            if (this.IsTest)
            {
                result["TTAvailabilityCode"] = "10";
            }

            foreach (var kvp in this._currentInterviewRepository.QuotaVariables)
            {
                this._log.Debug("Adding the sample variable Key: {0}, Value: {1}", kvp.Key, kvp.Value);
                // Indexer assignment, so a repeated key keeps its last value instead of throwing.
                result[kvp.Key] = kvp.Value;
            }

            return result;
        }

        /// <summary>
        /// Gets the resume data.
        /// </summary>
        /// <param name="sampleRecordId">The sample record id.</param>
        /// <returns>
        /// The resume data array.
        /// </returns>
        public byte[] GetResumeData(int sampleRecordId)
        {
            return this._currentInterviewRepository.GetResumeData();
        }

        /// <summary>
        /// Stores the data.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="interviewNumber">The interview number.</param>
        /// <param name="interviewAnswerData">The interview answer data.</param>
        /// <param name="sampleRecord">The sample record.</param>
        /// <param name="reason">The reason.</param>
        public void StoreData(string interviewId, int interviewNumber, IInterviewAnswerData interviewAnswerData, IEnumerable<KeyValuePair<string, string>> sampleRecord, int reason)
        {
            TordeRia.Unused.Parameter(interviewNumber);
            TordeRia.Ensure.ArgumentNotNull(interviewAnswerData, "interviewAnswerData");

            var answerData = AnswerDataToString(interviewAnswerData.ClosedAnswerData);

            // The interviewer id is the 8 characters starting at index 20 of the decoded
            // closed-answer text, so that text must hold at least 28 characters; a 30-character
            // text gives characters 20 to 27. ResumeData is materialized into an array with
            // ToArray.
            var interviewResult = new InterviewResult
                {
                    SurveyId = this.Id,
                    InterviewId = interviewId,
                    Reason = reason,
                    ClosedAnswerData = answerData,
                    OpenEndedAnswerData = AnswerDataToString(interviewAnswerData.OpenEndedAnswerData),
                    ResumeData = interviewAnswerData.ResumeData.ToArray(),
                    InterviewerId = answerData.Substring(20, 8)
                };

            this._currentInterviewRepository.StoreData(interviewResult, sampleRecord);
        }


        public bool IsTest
        {
            get
            {
                // Read from the repository on every access rather than stored here.
                return this._currentInterviewRepository.IsTest;
            }
        }

        public bool IsInternalTest
        {
            get 
            {
                // Fixed to false; unlike IsTest, it is not taken from the repository.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is local.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is local; otherwise, <c>false</c>.
        /// </value>
        public bool IsLocal { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is capi.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is capi; otherwise, <c>false</c>.
        /// </value>
        public bool IsCapi
        {
            get
            {
                return true;
            }
        }

        public SurveyLinkType LinkType { get; set; }

        public void AddRelocation(string id, string location)
        {
            // Registering an existing id again replaces its location rather than throwing.
            this.Relocations[id] = location;
        }

        public string Relocation(string relocationId, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            var relocationUrl = string.Empty;
            // Local surveys never relocate: an empty string comes back before any lookup or field
            // replacement.
            if (IsLocal)
            {
                return relocationUrl;
            }

            // A null or empty id keeps the empty string; an id with no registered location makes
            // the lookup return null.
            if (!string.IsNullOrEmpty(relocationId))
            {
                relocationUrl = GetRelocationUrlForSurvey(relocationId);
            }

            // Without a sample record the URL is returned as found, with placeholders left in
            // place.
            if (sampleRecord == null)
            {
                return relocationUrl;
            }

            return ReplaceFieldsInRelocationUrl(relocationUrl, sampleRecord);
        }

        private string GetRelocationUrlForSurvey(string relocationId)
        {
            // Keys are unique, so SingleOrDefault gives the matching location, or null when
            // absent; == compares ordinally and case-sensitively.
            return this.Relocations.Where(pair => pair.Key == relocationId).Select(pair => pair.Value).SingleOrDefault();
        }

        public void AddTranslation(string language, string id, string translation)
        {
            // Translations are ignored for Meta links and local surveys. Lookups then rely on what
            // was stored before and on the default texts.
            if (this.LinkType == SurveyLinkType.Meta || IsLocal)
            {
                return;
            }

            IDictionary<string, string> surveyTranslation;
            // The first translation for a language creates its inner dictionary; a later one with
            // the same id overwrites the earlier one.
            if (!this.Translations.TryGetValue(language, out surveyTranslation))
            {
                surveyTranslation = new Dictionary<string, string>();
                Translations[language] = surveyTranslation;
            }

            surveyTranslation[id] = translation;
        }

        public void CopySettings(ISurvey destination)
        {
            throw new NotSupportedException();
        }

        public string UnavailableButtonsDefinition
        {
            get
            {
                // Rebuilds the comma-separated form from the parsed list, so a value set as "a,,b"
                // reads back as "a,b".
                return String.Join(",", this._unavailableButtons);
            }

            set
            {
                // Null and empty both give an empty list. Empty segments are removed but spaces
                // are kept, so "a, b" gives "a" and " b".
                var unavailableButtons = string.IsNullOrEmpty(value) ? string.Empty : value;
                this._unavailableButtons = unavailableButtons.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public Button GetLocalizedButton(ButtonDefinition button, string language)
        {
            TordeRia.Ensure.ArgumentNotNull(button, "button");
            // The translation key is "Button" followed by the button's formatted text, e.g.
            // "ButtonNext" when it formats as "Next"; Name uses the explicit string conversion
            // instead.
            var buttonId = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Button{0}", button);
            var buttonText = GetTranslatedText(language, buttonId, button.DefaultText);

            return new Button { Name = (string)button, Text = buttonText };
        }

        public ErrorMessage GetLocalizedErrorMessage(ErrorMessageDefinition errorMessage, string language)
        {
            TordeRia.Ensure.ArgumentNotNull(errorMessage, "errorMessage");
            // The error message's own Id is the translation key, and DefaultMessageFormat is the
            // last fallback.
            return new ErrorMessage
            {
                Id = errorMessage.Id,
                MessageFormat = GetTranslatedText(language, errorMessage.Id, errorMessage.DefaultMessageFormat),
            };
        }

        private static string ReplaceFieldsInRelocationUrl(string relocationUrl, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            // Each sample field replaces every "{Key}" placeholder with its value, in enumeration
            // order; "next/{Id}" with Id = 42 becomes "next/42". A null or empty URL is returned
            // unchanged.
            return string.IsNullOrEmpty(relocationUrl)
                ? relocationUrl
                : sampleRecord.Aggregate(relocationUrl, (x, pair) => x.Replace(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{{0}}}", pair.Key), pair.Value));
        }

        private string GetTranslatedText(string language, string key, string defaultText)
        {
            IDictionary<string, string> surveyTranslation;
            string translation;

            // Lookup runs first in the requested language, then in the "Default" language entry,
            // then falls back to the caller's text. A language that exists but lacks the key still
            // falls through.
            if (this.Translations.TryGetValue(language, out surveyTranslation) &&
                surveyTranslation.TryGetValue(key, out translation))
            {
                return translation;
            }
            
            return this.GetDefaultLanguageText(key, defaultText);
        }

        private string GetDefaultLanguageText(string key, string defaultText)
        {
            const string DefaultLanguageKey = "Default";
            string translation = null;

            IDictionary<string, string> surveyTranslation;
            if (this.Translations.TryGetValue(DefaultLanguageKey, out surveyTranslation))
            {
                surveyTranslation.TryGetValue(key, out translation);
            }

            // A "Default" entry holding the key wins over defaultText, even if the stored text is
            // empty.
            return translation ?? defaultText;
        }

        private static string AnswerDataToString(IEnumerable<byte[]> answerData)
        {
            TordeRia.Ensure.ArgumentNotNull(answerData, "answerData");

            var builder = new StringBuilder();
            // Each chunk is decoded as UTF-16 little-endian, and a line break goes before every
            // later chunk while the builder already holds text. Leading chunks that decode to
            // nothing therefore add no separator, and an empty sequence gives an empty string.
            foreach (var data in answerData)
            {
                if (builder.Length > 0)
                {
                    builder.AppendLine();
                }

                builder.Append(System.Text.Encoding.Unicode.GetString(data));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the unloaded QuickCode buffer is released here; after Load it is already null.
            if (disposing && this.QuickCodeStream != null)
            {
                this.QuickCodeStream.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

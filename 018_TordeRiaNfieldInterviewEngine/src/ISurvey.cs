/*
 * Describes a loaded survey: its ids, questionnaire, quick code, translations, relocations and
 * test or mode flags. It also covers per-respondent sample records, resume data and answer
 * storage. As an ILanguageLocalizationProvider, a survey also supplies localized buttons and error
 * messages.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Interface for a survey
    /// </summary>
    public interface ISurvey: ILanguageLocalizationProvider
    {
        string Id { get; set; }
        string DomainId { get; set; }
        IQuestionnaire Questionnaire { get; }

        int ErrorCode { get; set; }

        string ErrorMessage { get; set; }
        
        void AddQuickCode(byte[] quickCodeData);

        void Load();
        void LoadFromStream(Stream stream);

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IEnumerable<KeyValuePair<string, string>> GetSampleRecord(string respondentKey);

        byte[] GetResumeData(int sampleRecordId);

        /// <summary>
        /// Receives the encoded answers together with only the changes to the sample record, not
        /// the whole record, plus an integer reason.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        void StoreData(string interviewId, int interviewNumber, IInterviewAnswerData interviewAnswerData, 
            IEnumerable<KeyValuePair<string, string>> changesToSampleRecord, int reason);

        bool IsTest { get; }
        bool IsInternalTest { get; }
        bool IsLocal { get; set; }
        bool IsCapi { get; }

        SurveyLinkType LinkType { get; set; }

        void AddRelocation(string id, string location);

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        string Relocation(string relocationId, IEnumerable<KeyValuePair<string, string>> sampleRecord); 

        void AddTranslation(string language, string id, string translation);

        /// <summary>
        /// Writes this survey's settings into the given destination, so the argument is the object
        /// that is modified.
        /// </summary>
        void CopySettings(ISurvey destination);

        string UnavailableButtonsDefinition { get; set; }
    }
}

/*
 * Declares one question's stored answer, which can hold codes, a numeric value, text or open
 * answers, with every change routed through an IChangeHistory; the QuestionDataType enum names the
 * kind held.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IQuestionData
    {
        string Id { get; }
        void AddCode(int code, IChangeHistory changeHistory);
        void RemoveCode(int code, IChangeHistory changeHistory);
        bool HasCode(int code);
        bool HasAnyCode(IEnumerable<int> codes);
        IEnumerable<int> Codes { get; }
        double Value { get; }
        void SetValue(double value, IChangeHistory changeHistory);
        string TextValue { get; }
        void SetTextValue(string value, IChangeHistory changeHistory);
        bool Empty { get; }
        int Count { get; }
        void Clear(IChangeHistory changeHistory);
        /// <summary>
        /// The answer arrives as a string whatever the data type, with a flag marking input that
        /// came from a button.
        /// </summary>
        void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButton);
        bool KeepData { get; }
        void SetOpenAnswer(string id, string value, IChangeHistory changeHistory);
        IEnumerable<KeyValuePair<string, string>> OpenAnswers { get; }
        IField RecordPosition { get; }
        QuestionDataType DataType { get; }
    }

    internal enum QuestionDataType
    {
        /// <summary>
        /// As the first member, None is the default value (0) of any QuestionDataType field that
        /// has not been assigned.
        /// </summary>
        None,
        Codes,
        Numeric,
        Text
    }
}

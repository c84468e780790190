/*
 * Question data for questions that store nothing: every read returns an empty or zero result, and
 * DataType is None. Clearing, removing codes and setting orders, display orders or open answers
 * are accepted and ignored. Adding a code or setting a value, text value or answer value throws
 * NotImplementedException naming the question id.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class QuestionDataNoData : IQuestionData
    {
        public QuestionDataNoData(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public IEnumerable<int> Codes => Enumerable.Empty<int>();

        public double Value => 0;

        public string TextValue => string.Empty;

        public bool Empty => true;

        public int Count => 0;

        public bool KeepData => false;

        public IEnumerable<KeyValuePair<string, string>> OpenAnswers => Enumerable.Empty<KeyValuePair<string, string>>();

        /// <summary>
        /// No record position exists, so callers get null here.
        /// </summary>
        public IField RecordPosition => null;

        public QuestionDataType DataType => QuestionDataType.None;

        public string OrderedAnswers => string.Empty;

        public string DisplayOrder => string.Empty;

        public string JavaScriptRepresentation => string.Empty;

        public void AddCode(int code, IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException("Question " + Id + " cannot store data");
        }

        /// <summary>
        /// Like RemoveCode and the order and open-answer setters, this does nothing and never
        /// throws, unlike AddCode.
        /// </summary>
        public void Clear(IChangeHistory changeHistory)
        { }

        /// <summary>
        /// Always false, matching the empty Codes sequence.
        /// </summary>
        public bool HasCode(int code)
        {
            return false;
        }

        public void RemoveCode(int code, IChangeHistory changeHistory)
        { }

        public void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButtonOrMulti)
        {
            throw new System.NotImplementedException("Question " + Id + " cannot store data");
        }

        public void SetDisplayOrder(IEnumerable<int> displayOrder)
        { }

        public void SetOpenAnswer(string id, string value, IChangeHistory changeHistory)
        { }

        public void SetOrderedAnswers(string orderedAnswers, IChangeHistory changeHistory)
        { }

        public void SetTextValue(string value, IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException("Question " + Id + " cannot store data");
        }

        public void SetValue(double value, IChangeHistory changeHistory)
        {
            throw new System.NotImplementedException("Question " + Id + " cannot store data");
        }
    }
}

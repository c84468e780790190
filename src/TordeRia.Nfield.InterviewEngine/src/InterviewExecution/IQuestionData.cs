/*
 * The data held for one question, serialized through protobuf-net as one of four storage kinds:
 * codes, text, value and use buttons. It holds codes, a numeric value, text, open answers, ordered
 * answers and display order, a record position and a JavaScript representation.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;
using System.Collections.Generic;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// AsReferenceDefault keeps a shared question data object as one instance after
    /// deserialization; the tags 1000 to 1003 must stay fixed for stored data to be read.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    [ProtoInclude(1000, typeof(QuestionDataCodes))]
    [ProtoInclude(1001, typeof(QuestionDataText))]
    [ProtoInclude(1002, typeof(QuestionDataValue))]
    [ProtoInclude(1003, typeof(QuestionDataUseButton))]
    internal interface IQuestionData
    {
        string Id { get; }
        /// <summary>
        /// Every mutator except SetDisplayOrder receives an IChangeHistory, which matches the
        /// question-data creators on IChangeFactory.
        /// </summary>
        void AddCode(int code, IChangeHistory changeHistory);
        void RemoveCode(int code, IChangeHistory changeHistory);
        bool HasCode(int code);
        IEnumerable<int> Codes { get; }
        double Value { get; }
        void SetValue(double value, IChangeHistory changeHistory);
        string TextValue { get; }
        void SetTextValue(string value, IChangeHistory changeHistory);
        bool Empty { get; }
        int Count { get; }
        void Clear(IChangeHistory changeHistory);
        /// <summary>
        /// isButtonOrMulti defaults to false, so callers must pass true for button or multiple
        /// answers.
        /// </summary>
        void SetAnswerValue(string value, IChangeHistory changeHistory, bool isButtonOrMulti = false);
        bool KeepData { get; }
        void SetOpenAnswer(string id, string value, IChangeHistory changeHistory);
        IEnumerable<KeyValuePair<string, string>> OpenAnswers { get; }
        IField RecordPosition { get; }
        QuestionDataType DataType { get; }
        string OrderedAnswers { get; }
        void SetOrderedAnswers(string orderedAnswers, IChangeHistory changeHistory);
        string DisplayOrder { get; }
        /// <summary>
        /// The display order is set from ints but read back as a string.
        /// </summary>
        void SetDisplayOrder(IEnumerable<int> displayOrder);
        string JavaScriptRepresentation { get; }

    }
}

/*
 * Creates IQuestionData for codes, values, text and use buttons, each tied to an IField record
 * position, or builds one from given answers for a data type.
 */
using System.Collections.Generic;
using ProtoBuf;
using TordeRia.Nfield.InterviewEngine.QuickCode;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IQuestionDataFactory
    {
        /// <summary>
        /// The multiple flag selects whether more than one code can be stored.
        /// </summary>
        IQuestionData CreateQuestionDataCodes(string id, bool multiple, IField recordPosition);
        IQuestionData CreateQuestionDataValue(string id, IField recordPosition);
        /// <summary>
        /// The onlyOpenAnswers flag limits the text data to open answers.
        /// </summary>
        IQuestionData CreateQuestionDataText(string id, IField recordPosition, bool onlyOpenAnswers);
        /// <summary>
        /// This creator takes a data type and answers instead of a record position.
        /// </summary>
        IQuestionData CreateQuestionDataForInterviewData(string id, QuestionDataType dataType, IEnumerable<Answer> answers);
        IQuestionData CreateQuestionDataUseButtons(string id, IField recordPosition);
    }
}

/*
 * Declares creation of IQuestionData for codes, a numeric value or text, each given an id and an
 * IField record position.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IQuestionDataFactory
    {
        IQuestionData CreateQuestionDataCodes(string id, bool multiple, IField recordPosition);
        IQuestionData CreateQuestionDataValue(string id, IField recordPosition);
        /// <summary>
        /// onlyOpenAnswers is a flag that only the text variant takes.
        /// </summary>
        IQuestionData CreateQuestionDataText(string id, IField recordPosition, bool onlyOpenAnswers);
    }
}

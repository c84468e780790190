/*
 * Kinds of question data; None, declared first, is the zero default.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal enum QuestionDataType
    {
        None,

        Codes,

        Numeric,

        Text,

        UseButtons,
        TextML,
        Datetime
    }
}

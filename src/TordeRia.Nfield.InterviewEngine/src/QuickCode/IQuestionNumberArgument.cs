/*
 * Refers to a question by integer number and by id argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IQuestionNumberArgument : IArgument
    {
        int QuestionNumber { get; }

        IIdArgument QuestionId { get; }
    }
}

/*
 * Argument pairing a question reference with a form item reference.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IQuestionFormItemArgument : IArgument
    {
        IArgument QuestionReference { get; }
        IArgument FormItemReference { get; }
    }
}

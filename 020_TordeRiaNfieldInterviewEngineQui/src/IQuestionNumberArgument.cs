/*
 * An argument carrying one question number.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IQuestionNumberArgument : IArgument
    {

        int QuestionNumber { get; }
    }
}

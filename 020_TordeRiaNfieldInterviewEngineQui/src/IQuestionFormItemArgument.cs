/*
 * A question number argument that adds a form item reference.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IQuestionFormItemArgument : IQuestionNumberArgument
    {
        int FormItemReference { get; }
    }
}

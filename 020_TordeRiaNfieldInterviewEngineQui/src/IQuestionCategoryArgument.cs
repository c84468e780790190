/*
 * An argument naming a question number and a category reference within it.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IQuestionCategoryArgument : IArgument
    {

        int QuestionNumber { get; }

        int CategoryReference { get; }
    }
}

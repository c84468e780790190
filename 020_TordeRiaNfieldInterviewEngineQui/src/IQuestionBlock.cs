/*
 * A constrained input item with a question number, a category Order and a dummy flag.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IQuestionBlock : IInputItemConstraintContainer, IInputItem
    {

        int QuestionNumber { get; }

        Order CategoryOrder { get; }
        
        bool IsDummy  { get; }
    }
}

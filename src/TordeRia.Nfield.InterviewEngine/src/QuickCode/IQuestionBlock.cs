/*
 * Question joining constraint container, input item, ordered block and category holder, adding
 * number, id, dummy flag and settable variable, multi and use-buttons blocks.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IQuestionBlock : IInputItemConstraintContainer, IInputItem, IOrderedBlock, ICategoryHolder
    {
        int QuestionNumber { get; }

        string QuestionVariable { get; set; }

        string Id { get; }

        bool IsDummy { get; }

        IMultiBlock MultiBlock { get; set; }

        IUseButtonsBlock UseButtonsBlock { get; set; }
    }
}

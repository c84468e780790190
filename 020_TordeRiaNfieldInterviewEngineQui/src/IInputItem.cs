/*
 * A block that takes input, described by its field, option flags and question type.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IInputItem : IBlock
    {

        IField Field { get; }

        QuestionnaireItemOptions Options { get; }

        QuickCodeQuestionType QuestionType { get; }
    }
}

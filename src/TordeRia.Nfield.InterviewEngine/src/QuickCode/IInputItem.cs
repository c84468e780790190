/*
 * Block that takes input: a field, item options and a question type.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    using StructuredDocuments;

    public interface IInputItem : IBlock
    {
        IField Field { get; }

        QuestionnaireItemOptions Options { get; }

        QuickCodeQuestionType QuestionType { get; }
    }
}

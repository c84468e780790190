/*
 * Argument describing a form item: its question type, options, field and category number.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IFormItemDefinitionArgument : IArgument
    {
        QuickCodeQuestionType ItemType { get; }
        QuestionnaireItemOptions Options { get; }
        IField Field { get; }
        int CategoryNumber { get; }
    }
}

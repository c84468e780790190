/*
 * An argument that defines a form item by question type, option flags, field and category number.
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

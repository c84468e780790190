/*
 * A block naming a source block together with a question, a form item and a variable reference.
 */
using TordeRia.Nfield.StructuredDocuments;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ISaveBlock : IBlock
    {
        IBlock Source { get; }
        IQuestionBlock Question { get; }
        IFormItemBlock FormItem { get; }
        IVariableReferenceArgument VariableReference { get; }
    }
}

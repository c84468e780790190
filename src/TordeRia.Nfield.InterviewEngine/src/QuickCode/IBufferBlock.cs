/*
 * Block exposing a variable reference and a concrete QuestionNumberArgument rather than an
 * interface.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IBufferBlock : IBlock
    {
        IVariableReferenceArgument VariableReference { get; }

        Implementation.QuestionNumberArgument QuestionNumberArgument { get; }
    }
}

/*
 * Compound block pairing a target variable reference with a value expression argument.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IPutBlock : ICompoundBlock
    {
        IVariableReferenceArgument VariableReference { get; }

        IArgument ValueExpression { get; }
    }
}

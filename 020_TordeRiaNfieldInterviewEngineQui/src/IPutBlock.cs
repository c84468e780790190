/*
 * A compound block that pairs a variable reference with a value expression argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IPutBlock : ICompoundBlock
    {

        IVariableReferenceArgument VariableReference { get; }

        IArgument ValueExpression { get; }
    }
}

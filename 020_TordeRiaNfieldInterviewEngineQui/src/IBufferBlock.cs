/*
 * A block that exposes one variable reference argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IBufferBlock : IBlock
    {

        IVariableReferenceArgument VariableReference { get; }
    }
}

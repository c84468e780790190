/*
 * A block that carries one reason argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IEndWithReasonBlock : IBlock
    {

        IArgument Reason { get; }
    }
}

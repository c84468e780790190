/*
 * A block with a single location argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IJumpBlock : IBlock
    {

        IArgument Location { get; }
    }
}

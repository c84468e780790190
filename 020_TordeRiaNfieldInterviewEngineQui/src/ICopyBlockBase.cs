/*
 * Base contract for copy blocks, each with a target argument and a source argument.
 */
using TordeRia.Nfield.StructuredDocuments;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ICopyBlockBase : IBlock
    {
        IArgument Target { get; }

        IArgument Source { get; }
    }
}

/*
 * Base block shape exposing a target argument and a source argument.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface ICopyBlockBase : IBlock
    {
        IArgument Target { get; }

        IArgument Source { get; }
    }
}

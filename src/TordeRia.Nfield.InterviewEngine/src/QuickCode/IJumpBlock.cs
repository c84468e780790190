/*
 * Block whose location is given as a general argument.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IJumpBlock : IBlock
    {
        IArgument Location { get; }
    }
}

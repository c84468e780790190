/*
 * Block with target and source arguments, the same shape as ICopyBlockBase.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface ICountBlock : IBlock
    {
        IArgument Target { get; }

        IArgument Source { get; }
    }
}

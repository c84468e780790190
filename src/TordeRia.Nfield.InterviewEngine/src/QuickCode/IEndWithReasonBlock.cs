/*
 * Block exposing its reason as a general argument, not a fixed integer.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IEndWithReasonBlock : IBlock
    {
        IArgument Reason { get; }
    }
}

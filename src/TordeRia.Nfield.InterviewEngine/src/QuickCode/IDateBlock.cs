/*
 * Block whose target argument can be both read and reassigned.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IDateBlock : IBlock
    {
        IArgument Target { get; set; }
    }
}

/*
 * Compound block identified by a fixed integer end reason.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    using StructuredDocuments;

    internal interface IEndpageBlock : ICompoundBlock
    {
        int EndReason { get; }
    }
}

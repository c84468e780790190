/*
 * Compound block exposing its display order as an Order.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IOrderedBlock : ICompoundBlock
    {
        Order DisplayOrder { get; }
    }
}

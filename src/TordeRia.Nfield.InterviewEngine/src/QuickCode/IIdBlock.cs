/*
 * Block exposing a single string id.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IIdBlock : IBlock
    {
        string Id { get; }
    }
}

/*
 * A document element that loads from a stream and reports its type, source line and execution id.
 * It links to its first child and next sibling for walking the tree.
 */
using TordeRia.Nfield.StructuredDocuments;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IBlock : IDocumentElement<IBlock>
    {

        BlockType BlockType { get; }
        int LineNumber { get; }
        void LoadFrom(IStreamReader reader);

        long ExecutionId { get; }

        bool IsWhiteSpace { get; }

        IBlock FirstChildElement { get; }
        IBlock NextSiblingElement { get; }
    }
}

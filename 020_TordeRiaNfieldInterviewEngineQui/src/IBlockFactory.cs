/*
 * Builds the next block read from a stream, placing it in a given document under a given parent.
 */
using TordeRia.Nfield.StructuredDocuments;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IBlockFactory
    {
        IBlock CreateBlockFromReader(IDocument<IBlock> document, IDocumentElement<IBlock> parent, IStreamReader reader);
    }
}

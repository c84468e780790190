/*
 * Single factory method that reads one block from a stream into a given document and parent.
 */
using System.IO;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IBlockFactory
    {
        IBlock CreateBlockFromReader(IDocument<IBlock> document, IDocumentElement<IBlock> parent, Stream reader);
    }
}

/*
 * Renders one block in an execution context and gives the next document element to visit, with
 * fromChild passed in when that choice is made.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IBlockRenderer
    {
        bool Render(IBlock block, IExecutionContext context);
        IDocumentElement<IBlock> NextBlock(IBlock block, IExecutionContext context, bool fromChild);
    }
}

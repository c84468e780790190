/*
 * Fallback renderer for blocks with no registered renderer type. It draws nothing and always moves
 * on to the next sibling.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.StructuredDocuments;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    internal sealed class NullBlockRenderer : IBlockRenderer
    {
        public bool Render(IBlock block, IExecutionContext context)
        {
            Unused.Parameters(block, context);
            return false;
        }

        /// <summary>
        /// Never enters children, so anything under such a block is skipped.
        /// </summary>
        public IDocumentElement<IBlock> NextBlock(IBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");

            return block.NextSibling;
        }
    }
}

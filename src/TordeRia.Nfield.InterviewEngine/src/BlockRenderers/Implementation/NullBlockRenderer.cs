/*
 * Fallback block renderer that produces no output and moves on to the next sibling, so any
 * children of the block are skipped.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    internal sealed class NullBlockRenderer : IBlockRenderer
    {
        public Task<bool> RenderAsync(IBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        public Task<IDocumentElement<IBlock>> NextBlockAsync(IBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");

            // fromChild is ignored, so this renderer never descends into children.
            return Task.FromResult(block.NextSibling);
        }
    }
}

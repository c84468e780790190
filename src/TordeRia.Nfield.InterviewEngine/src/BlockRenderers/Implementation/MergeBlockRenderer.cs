/*
 * Renders a merge block as a pure container that draws nothing itself. On first entry it steps
 * into its first child, and otherwise it leaves the choice of the next block to the compound base.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Merge)]
    internal sealed class MergeBlockRenderer : CompoundBlockRendererBase<IMergeBlock>
    {
        public MergeBlockRenderer(IBlockRendererRegistry blockRendererRegistry)
            : base(blockRendererRegistry)
        {
        }

        protected override Task<bool> RenderAsync(IMergeBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // Rendering yields no output of its own and reports false; the visible content comes
            // from the children reached through NextBlockAsync.
            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IMergeBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            // Entered from above (fromChild false) with children present, descend into the first
            // child; after a child finishes, or when there are none, defer to the base class.
            if (!fromChild && block.FirstChild != null)
            {
                return Task.FromResult(block.FirstChild);
            }

            return base.NextBlockAsync(block, context, fromChild, cancellationToken);
        }
    }
}

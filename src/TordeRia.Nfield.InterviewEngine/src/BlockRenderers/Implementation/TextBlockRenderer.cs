/*
 * Renders a text block only by awaiting the compound base class's HandleSubBlocksAsync for the
 * block. It produces no output of its own and returns false. The same class is registered both as
 * block renderer and as data map renderer for text blocks.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Text), DataMapRendererDefinition(BlockType.Text)]
    internal sealed class TextBlockRenderer : CompoundBlockRendererBase<ICompoundBlock>
    {
        public TextBlockRenderer(IBlockRendererRegistry blockRendererRegistry)
            : base(blockRendererRegistry)
        {
        }

        protected override async Task<bool> RenderAsync(ICompoundBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            await HandleSubBlocksAsync(block, context, cancellationToken);
            return false;
        }
    }
}

/*
 * Renderer for end-page blocks. It shows a block's content only when the block's EndReason equals
 * the interview's current end reason. In that case it opens a screen segment keyed by the block's
 * runtime id, adds a text-only group, and then renders the child blocks.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Endpage)]
    internal sealed class EndpageBlockRenderer : CompoundBlockRendererBase<IEndpageBlock>
    {
        public EndpageBlockRenderer(IBlockRendererRegistry blockRendererRegistry)
            : base(blockRendererRegistry)
        {
        }

        protected override async Task<bool> RenderAsync(IEndpageBlock block, InterviewExecution.IExecutionContext context, CancellationToken cancellationToken)
        {       
            // The enum is compared as an int, so an end reason of 3 matches only end pages whose
            // EndReason is 3. Non-matching pages return false and add nothing to the screen.
            if ((int)context.InterviewEndReason == block.EndReason)
            {
                var screenBuilder = context.GetExtension<IScreenBuilder>();
                var runner = context.GetExtension<IExecutingBlockContainer>();
                var id = runner.GetRuntimeId(block);
                var segmentBuilder = screenBuilder.AddSegmentBuilder(id);

                // The segment and its text-only group are created before HandleSubBlocksAsync runs
                // the children.
                segmentBuilder.AddGroupBuilder(GroupContentType.TextOnly, "endpage text");
                await HandleSubBlocksAsync(block, context, cancellationToken);

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

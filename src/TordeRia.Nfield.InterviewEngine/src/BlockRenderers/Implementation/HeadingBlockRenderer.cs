/*
 * Renders a heading block by registering it with the screen builder's current segment builder. Its
 * child blocks are not rendered here, and the method returns false.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Heading)]
    internal class HeadingBlockRenderer : BlockRendererBase<ICompoundBlock>
    {
        protected override Task<bool> RenderAsync(ICompoundBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            // The heading goes to whichever segment builder is current when this runs, so it is
            // tied to the segment opened before it.
            screenBuilder.CurrentSegmentBuilder.RegisterHeading(block);
            return Task.FromResult(false);
        }
    }
}

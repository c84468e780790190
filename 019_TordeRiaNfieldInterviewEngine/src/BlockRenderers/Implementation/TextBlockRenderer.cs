/*
 * Renders an instructions block by passing it to the base class's HandleSubBlocks, so whatever
 * appears comes from its sub-blocks; the renderer adds nothing of its own and returns false.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Instructions)]
    internal sealed class TextBlockRenderer : CompoundBlockRendererBase<ICompoundBlock>
    {
        public TextBlockRenderer(IBlockRendererRegistry blockRendererRegistry) : base(blockRendererRegistry)
        {
            
        }

        protected override bool Render(ICompoundBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            HandleSubBlocks(block, context);
            return false;
        }
    }
}

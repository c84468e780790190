/*
 * Registers a heading block with the current screen builder. This renderer handles no children,
 * since it derives from the plain renderer base rather than the compound one.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.HeadingBlockType)]
    internal class HeadingBlockRenderer : BlockRendererBase<ICompoundBlock>
    {
        /// <summary>
        /// Only registers the heading; the screen builder decides where it appears.
        /// </summary>
        protected override bool Render(ICompoundBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            screenBuilder.RegisterHeading(block);

            return false;
        }
    }
}

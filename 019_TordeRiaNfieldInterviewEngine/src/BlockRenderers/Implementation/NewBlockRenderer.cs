/*
 * Handles a new block: rendering reloads the styles for it, and navigation enters its children
 * first and then moves on to the next sibling.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.StructuredDocuments;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.NewBlockType)]
    internal sealed class NewBlockRenderer : CompoundBlockRendererBase<INewBlock>
    {
        public NewBlockRenderer(IBlockRendererRegistry blockRendererRegistry)
            : base(blockRendererRegistry)
        { }

        protected override bool Render(INewBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var stylesLoader = context.GetExtension<IStylesLoader>();
            stylesLoader.ReloadStyles(block);

            return false;
        }

        /// <summary>
        /// On first visit with children, the first child is entered. On the return from a child, or
        /// with no children, it goes to the next sibling, so the body runs once per pass.
        /// </summary>
        protected override IDocumentElement<IBlock> NextBlock(INewBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");

            return !fromChild && block.FirstChild != null ? block.FirstChild : block.NextSibling;
        }
    }
}

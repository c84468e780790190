/*
 * Handles a "new" block, registered both as a block renderer and as a data-map renderer. Rendering
 * only reloads the styles for this block through the context's styles loader. Navigation goes
 * depth-first: into the first child, then to the next sibling once the children are done.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.New)]
    [DataMapRendererDefinition(BlockType.New)]
    internal sealed class NewBlockRenderer : CompoundBlockRendererBase<INewBlock>
    {
        public NewBlockRenderer(IBlockRendererRegistry blockRendererRegistry)
            : base(blockRendererRegistry)
        {
        }

        protected override Task<bool> RenderAsync(INewBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // The styles loader is taken from the context's extensions, so it has to be available
            // before this block is rendered.
            IStylesLoader stylesLoader = context.GetExtension<IStylesLoader>();
            stylesLoader.ReloadStyles(block);

            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(INewBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");

            // Unlike the merge renderer, this never calls the base class: with no children, or on
            // return from a child, it moves straight to the next sibling, which may be null.
            return Task.FromResult(fromChild || block.FirstChild == null ? block.NextSibling : block.FirstChild);
        }
    }
}

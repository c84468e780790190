/*
 * Base class for renderers of blocks that have children. It keeps the renderer registry and
 * provides HandleSubBlocks. That method renders each child with its own renderer and lets the same
 * renderer choose the next block.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    internal abstract class CompoundBlockRendererBase<TCompoundBlock> : BlockRendererBase<TCompoundBlock>
        where TCompoundBlock : class, ICompoundBlock
    {
        private readonly IBlockRendererRegistry _blockRendererRegistry;

        protected CompoundBlockRendererBase(IBlockRendererRegistry blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(blockRendererRegistry, "blockRendererRegistry");
            _blockRendererRegistry = blockRendererRegistry;
        }

        protected IBlockRendererRegistry BlockRendererRegistry
        {
            get { return _blockRendererRegistry; }
        }

        /// <summary>
        /// Returns true as soon as any child's renderer returns true, and later children are left
        /// unrendered. It returns false when the chain of blocks ends.
        /// </summary>
        protected bool HandleSubBlocks(ICompoundBlock block, Nfield.InterviewEngine.InterviewExecution.IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");
            IDocumentElement<IBlock> child = block.FirstChild;
            while (child != null)
            {
                var renderer = this.BlockRendererRegistry.GetRendererForBlockType(child.Element.BlockType);
                if (renderer.Render(child.Element, context))
                {
                    return true;
                }

                // The next block may lie outside this block's children. For example, a subroutine
                // call returns the subroutine's first child, and the walk continues there.
                child = renderer.NextBlock(child.Element, context, false);
            }

            return false;
        }
    }
}

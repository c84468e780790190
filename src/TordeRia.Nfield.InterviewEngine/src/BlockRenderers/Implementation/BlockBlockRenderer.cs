/*
 * Renders a compound block by recording a position for it, registering its visible questions, and
 * then rendering each child with the renderer the registry returns for that child's block type.
 * The children's results are OR-ed together. If any child rendered, the current screen count is
 * advanced; otherwise the recorded position is undone. The combined result is returned so that an
 * enclosing renderer can do the same.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Block)]
    internal sealed class BlockBlockRenderer : CompoundBlockRendererBase<ICompoundBlock>
    {
        public BlockBlockRenderer(IBlockRendererRegistry blockRendererRegistry)
            : base(blockRendererRegistry)
        {
        }

        protected override async Task<bool> RenderAsync(ICompoundBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            bool renderBlock = false;

            // Create screen from this block (and execute included blocks)
            var executingScreen = context.GetExtension<IScreenBuilder>();
            IPosition position = context.GetExtension<IPosition>();
            // The position entry pairs this block with the id of the screen being built. It is
            // kept only if a child renders and is rolled back by Undo otherwise.
            await position.SetCurrentAsync(new PositionItem() { Block = block, ScreenId = executingScreen.ScreenId }, cancellationToken);

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            await evaluatorContext.AddVisibleQuestionsAsync(block, cancellationToken);

            var executeOnChildren = context.GetExtension<IExecuteOnChildren>();
            await executeOnChildren.ExecuteAsync(
                block,
                async subBlock =>
                    {
                        IBlockRenderer renderer = this.BlockRendererRegistry.GetRendererForBlockType(subBlock.Element.BlockType);

                        // The non-short-circuit OR evaluates the await on every call, so each
                        // child is still rendered after an earlier one returned true. For example,
                        // child results false, true, false leave renderBlock true, and the third
                        // child is still rendered.
                        renderBlock = renderBlock | await renderer.RenderAsync(subBlock.Element, context, cancellationToken);
                        
                        // Every child returns Continue, so this callback never stops the walk over
                        // the children early.
                        return ChildExecuteResult.Continue;
                    }, null, cancellationToken);

            if (renderBlock)
            {
                // Make current screen the actual screen
                position.CurrentScreenCount++; 
            }
            else
            {
                // Undo Make current Screen the actual screen
                position.Undo();
            }

            return renderBlock;
        }
    }
}

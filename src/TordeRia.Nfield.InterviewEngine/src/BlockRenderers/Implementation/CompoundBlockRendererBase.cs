/*
 * Base class for renderers of blocks with children. It supplies the renderer registry and
 * HandleSubBlocksAsync. That method runs each child through the context's child executor and
 * renders it with the renderer registered for its block type. The first child whose render returns
 * true stops the walk, and the method then returns true; otherwise it returns false.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    internal abstract class CompoundBlockRendererBase<TCompoundBlock> : BlockRendererBase<TCompoundBlock>
        where TCompoundBlock : class, ICompoundBlock
    {
        protected IBlockRendererRegistry BlockRendererRegistry { get; private set; }

        protected CompoundBlockRendererBase(IBlockRendererRegistry blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(blockRendererRegistry, nameof(blockRendererRegistry));

            BlockRendererRegistry = blockRendererRegistry;
        }

        /// <summary>
        /// The result is set inside the callback, so it is read only after ExecuteAsync has been
        /// awaited.
        /// </summary>
        protected async Task<bool> HandleSubBlocksAsync(ICompoundBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            var result = false;

            var childExecutor = context.GetExtension<IExecuteOnChildren>();
            await childExecutor.ExecuteAsync(
                block,
                async subBlock =>
                    {
                        var blockRenderer = BlockRendererRegistry.GetRendererForBlockType(subBlock.Element.BlockType);
                        var callExit = await blockRenderer.RenderAsync(subBlock.Element, context, cancellationToken);

                        // With children A, B and C where B returns true, C is never rendered and
                        // the method returns true.
                        if (callExit)
                        {
                            result = true;
                            return ChildExecuteResult.Stop;
                        }

                        return ChildExecuteResult.Continue;
                    },
                null,
                cancellationToken);

            return result;
        }
    }
}

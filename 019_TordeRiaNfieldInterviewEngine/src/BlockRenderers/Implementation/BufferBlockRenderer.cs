/*
 * Renders a buffer block indirectly. The finalize service turns the buffer's value into a concrete
 * block, using the evaluator context and the dynamic block factory. That block is then sent to
 * whatever renderer the registry maps its type to.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Buffer)]
    internal sealed class BufferBlockRenderer : BlockRendererBase<IBufferBlock>
    {
        private readonly IBlockRendererRegistry _blockRendererRegistry;
        private readonly IFinalizeBufferBlock _finalizeBufferBlock;
        private readonly IDynamicBlockFactory _dynamicBlockFactory;

        public BufferBlockRenderer(IBlockRendererRegistry blockRendererRegistry,
                                    IFinalizeBufferBlock finalizeBufferBlock,
                                    IDynamicBlockFactory dynamicBlockFactory)
        {
            Ensure.ArgumentNotNull(blockRendererRegistry, "blockRendererRegistry");
            Ensure.ArgumentNotNull(finalizeBufferBlock, "finalizeBufferBlock");
            Ensure.ArgumentNotNull(dynamicBlockFactory, "dynamicBlockFactory");
            _blockRendererRegistry = blockRendererRegistry;
            _finalizeBufferBlock = finalizeBufferBlock;
            _dynamicBlockFactory = dynamicBlockFactory;
        }

        protected override bool Render(IBufferBlock block, Nfield.InterviewEngine.InterviewExecution.IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");
            var evaluatorContext = context.GetExtension<InterviewExecution.IEvaluatorContext>();
            var newBlock = _finalizeBufferBlock.GetFinalizedBufferValue(block, evaluatorContext, _dynamicBlockFactory);
            // The produced block may be of any type. An unmapped type gets the registry's
            // NullBlockRenderer.
            var renderer = _blockRendererRegistry.GetRendererForBlockType(newBlock.BlockType);
            renderer.Render(newBlock, context);
            // The inner renderer's return value is discarded, so this always reports false.
            return false;
        }
    }
}

/*
 * Renders a buffer block into the data map by turning it into a finalized block and handing that
 * block to the renderer the registry holds for its type. When the buffer has a variable reference,
 * the finalize service builds the block from it using the evaluator context. Otherwise a simple
 * text block holding a question tag is created. Nothing is written to the data map directly here.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Buffer)]
    internal class BufferBlockDataMapRenderer : BlockRendererBase<IBufferBlock>
    {
        private IBlockRendererRegistry _blockRendererRegistry;

        private IFinalizeBufferBlock _finalizeBufferBlock;

        private IDynamicBlockFactory _dynamicBlockFactory;

        public BufferBlockDataMapRenderer(
            IBlockRendererRegistry blockRendererRegistry,
            IFinalizeBufferBlock finalizeBufferBlock,
            IDynamicBlockFactory dynamicBlockFactory)
        {
            _blockRendererRegistry = blockRendererRegistry;
            _finalizeBufferBlock = finalizeBufferBlock;
            _dynamicBlockFactory = dynamicBlockFactory;
        }

        protected override async Task<bool> RenderAsync(IBufferBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");
    
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            IBlock finalizedBlock;
            if (block.VariableReference != null)
            {
                finalizedBlock = _finalizeBufferBlock.GetFinalizedBufferValue(block, evaluatorContext, _dynamicBlockFactory);
            }
            else
            {
                // QuestionId is used when present and QuestionNumber otherwise; either way the
                // value is wrapped as a tag, so an id of 12 gives "<Q12>".
                var questionNumber = block.QuestionNumberArgument.QuestionId != null ?
                                     string.Format("<Q{0}>", block.QuestionNumberArgument.QuestionId) :
                                     string.Format("<Q{0}>", block.QuestionNumberArgument.QuestionNumber);
                
                finalizedBlock = _dynamicBlockFactory.CreateSimpleTextBlock(block.Document, string.Format(CultureInfo.InvariantCulture, "{0:0}", questionNumber), isInterviewDependent: false);
            }
            // The lookup uses the finalized block's own type, so a different renderer than this
            // one does the actual rendering. Its result is awaited but not passed on, and this
            // method returns false either way.
            var blockRenderer = _blockRendererRegistry.GetRendererForBlockType(finalizedBlock.BlockType);
            await blockRenderer.RenderAsync(finalizedBlock, context, cancellationToken);
            return false;
        }
    }
}

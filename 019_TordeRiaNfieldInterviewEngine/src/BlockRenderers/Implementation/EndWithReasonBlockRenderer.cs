/*
 * Ends the interview with a reason computed at runtime. NextBlock evaluates the block's Reason
 * expression, stores it as the end reason, and jumps to the document's first end-of-file block.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinitionAttribute(BlockType.EndWithReason)]
    internal sealed class EndWithReasonBlockRenderer : BlockRendererBase<IEndWithReasonBlock>
    {
        private readonly IExpressionEvaluator _expressionEvaluator;

        public EndWithReasonBlockRenderer(IExpressionEvaluator expressionEvaluator)
        {
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            _expressionEvaluator = expressionEvaluator;
        }

        protected override IDocumentElement<IBlock> NextBlock(IEndWithReasonBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");
            Unused.Parameter(fromChild);

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            IExpressionEvaluatorResult result = _expressionEvaluator.EvaluateArgument(block.Reason, evaluatorContext, null);
            // The evaluated number is cast straight to the enum. A result of 3.0 becomes enum
            // value 3, fractions are truncated, and numbers with no named member are still stored.
            context.InterviewEndReason = (InterviewEndReason) result.ToDouble();
            return block.Document.FindElement<IEndOfFileBlock>(b => true);
        }

        /// <summary>
        /// Nothing is shown for this block; ending happens only in NextBlock.
        /// </summary>
        protected override bool Render(IEndWithReasonBlock block, IExecutionContext context)
        {
            return false;
        }
    }
}

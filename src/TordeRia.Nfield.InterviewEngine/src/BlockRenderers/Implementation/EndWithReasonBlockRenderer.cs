/*
 * Renderer that ends the interview with a reason computed at run time. NextBlockAsync evaluates
 * the block's Reason argument through the injected evaluator and the context's IEvaluatorContext.
 * It stores the result as the end reason and jumps to the document's end-of-file block, and
 * RenderAsync outputs nothing.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.EndWithReason)]
    internal sealed class EndWithReasonBlockRenderer : BlockRendererBase<IEndWithReasonBlock>
    {
        private readonly IExpressionEvaluator _expressionEvaluator;

        public EndWithReasonBlockRenderer(IExpressionEvaluator expressionEvaluator)
        {
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");

            _expressionEvaluator = expressionEvaluator;
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IEndWithReasonBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var result = _expressionEvaluator.EvaluateArgument(block.Reason, evaluatorContext);

            // The value goes through double and then an enum cast. The cast truncates toward zero,
            // so 3.9 becomes code 3, and a number that matches no SystemResponseCode member is
            // still stored as is.
            context.InterviewEndReason = (SystemResponseCode)result.ToDouble();
            return Task.FromResult((IDocumentElement<IBlock>)((IDocumentElement<IBlock>)block.Document).FindElement<IEndOfFileBlock>(b => true));
        }

        protected override Task<bool> RenderAsync(IEndWithReasonBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }
    }
}

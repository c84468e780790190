/*
 * Turns a buffer block's variable reference into a block. The reference is evaluated through the
 * injected evaluator. If the result already carries a block, that block is returned as is;
 * otherwise the result's text is wrapped in a new simple text block in the buffer's document.
 */
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Registered as a singleton, so one instance serves every caller; it keeps no per-call state
    /// besides the injected evaluator.
    /// </summary>
    [Binding(typeof(IFinalizeBufferBlock), Behavior = BindingBehavior.Singleton)]
    internal class FinalizeBufferBlock : IFinalizeBufferBlock
    {
        private readonly IExpressionEvaluator _expressionEvaluator;

        public FinalizeBufferBlock(IExpressionEvaluator expressionEvaluator)
        {
            _expressionEvaluator = expressionEvaluator;
        }

        public IBlock GetFinalizedBufferValue(IBufferBlock block, IEvaluatorContext context, IDynamicBlockFactory dynamicBlockFactory)
        {
            Ensure.ArgumentNotNull(dynamicBlockFactory, "dynamicBlockFactory");
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // The caller supplies the evaluator context, so the same reference can yield different
            // values per interview.
            IExpressionEvaluatorResult result = _expressionEvaluator.EvaluateArgument(block.VariableReference, context);
            var blockEvaluatorResult = result as IBlockEvaluatorResult;
            if (blockEvaluatorResult != null)
            {
                return blockEvaluatorResult.Block;
            }

            // The new text block is created in the buffer block's own document, not in the
            // context's.
            return dynamicBlockFactory.CreateSimpleTextBlock(block.Document,
                string.Format(CultureInfo.InvariantCulture, "{0:0}", result.ToString()));
        }
    }
}

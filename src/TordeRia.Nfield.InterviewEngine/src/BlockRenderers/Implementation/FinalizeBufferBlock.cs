/*
 * Turns a buffer block's variable reference into a block that can be rendered. It evaluates the
 * reference with the injected expression evaluator. A result that already wraps a block is
 * returned as it is. Any other result becomes a simple text block from the dynamic block factory,
 * which keeps the result's interview-dependence flag. The class is bound as a singleton and holds
 * only the evaluator, so one instance is shared across calls.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Dynamic;
using System.Globalization;
using System.Linq.Expressions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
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
            // The shorter overload passes a null language.
            return this.GetFinalizedBufferValue(block, context, dynamicBlockFactory, null);
        }

        public IBlock GetFinalizedBufferValue(IBufferBlock block, IEvaluatorContext context, IDynamicBlockFactory dynamicBlockFactory, string language)
        {
            Ensure.ArgumentNotNull(dynamicBlockFactory, "dynamicBlockFactory");
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            IExpressionEvaluatorResult result = _expressionEvaluator.EvaluateArgument(block.VariableReference, context);

            var blockEvaluatorResult = result as IBlockEvaluatorResult;
            // A block-valued result is handed back directly, with no text conversion and no new
            // block created.
            if (blockEvaluatorResult != null)
            {
                return blockEvaluatorResult.Block;
            }

            // Only while a data map is being generated do double results get the "F0" format
            // string. Otherwise the general ToString path below is used.
            if (context.IsGeneratingDataMap)
            {
                var doubleResult = result as DoubleExpressionEvaluatorResult;
                if (doubleResult != null)
                {
                    return dynamicBlockFactory.CreateSimpleTextBlock(block.Document, string.Format(CultureInfo.InvariantCulture, "{0:0}", doubleResult.ToString("F0")), result.IsInterviewDependent);
                }
            }

            // The argument is already a string, and strings ignore the "{0:0}" format specifier,
            // so the text passes through unchanged.
            return dynamicBlockFactory.CreateSimpleTextBlock(block.Document, string.Format(CultureInfo.InvariantCulture, "{0:0}", result.ToString()), result.IsInterviewDependent);
        }
    }
}

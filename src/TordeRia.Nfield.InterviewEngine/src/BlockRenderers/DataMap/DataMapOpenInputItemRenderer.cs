/*
 * Turns the range settings of a number question into min/max constraints on the data-map builder
 * taken from the execution context. RenderInputItems acts on number questions and calls
 * AddNumberConstraints. That method either evaluates an explicit range expression and flattens it
 * into pairs through SplitRange, or adds a single pair running from zero, or from an evaluated
 * minimum, up to the maximum computed by GetRangeConstraintMaximum.
 */
using System.Collections.Generic;
using System.Data;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapQuestionInputItemRendererDefinition(QuickCodeQuestionType.Number)]
    class DataMapOpenInputItemRenderer : BlockRenderers.Implementation.OpenInputItemRenderer
    {
        public DataMapOpenInputItemRenderer(IOpenBuilderFactory openBuilderFactory, IBlockRendererRegistry blockRendererRegistry, IExpressionEvaluator expressionEvaluator, IQuestionDataFactory questionDataFactory, ICurrentAnswerHelper currentAnswerHelper) : base(openBuilderFactory, blockRendererRegistry, expressionEvaluator, questionDataFactory, currentAnswerHelper)
        {
        }

        public override void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            // Other question types add no constraints, so the call returns without touching the
            // builder.
            if (block.QuestionType == QuickCodeQuestionType.Number)
            {
                AddNumberConstraints(block, context);
            }
        }

        private void AddNumberConstraints(IQuestionBlock block, IExecutionContext context)
        {
            var builder = context.GetExtension<IDataMapBuilder>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            var rangeBlock = block.GetConstraint<IRangeBlock>(InputItemConstraintType.Range);
            if (rangeBlock != null)
            {
                var range = _expressionEvaluator.EvaluateArgument(rangeBlock.RangeValue, evaluatorContext);
                // The evaluated range can be a semicolon chain, and each piece becomes its own
                // constraint. For example, a chain holding the range 1 to 5 and the single value
                // 10 adds (1, 5) and then (10, 10).
                var ranges = SplitRange(range);
                foreach (var split in ranges)
                {
                    var min = split.Min;
                    var max = split.Max;
                    builder.AddConstraint(min, max);
                }
            }
            else
            {
                // The lower bound stays 0 unless a Minimum constraint is present.
                var min = 0D;
                var max = GetRangeConstraintMaximum(block, context, block.Field);

                var minimum = block.GetConstraint<IRangeBlock>(InputItemConstraintType.Minimum);
                if (minimum != null)
                {
                    min = _expressionEvaluator.EvaluateArgument(minimum.RangeValue, evaluatorContext).ToDouble();
                }
                builder.AddConstraint(min, max);
            }
        }

        /// <summary>
        /// Flattens depth-first: a semicolon result yields every pair from Value before any pair
        /// from Next. A range gives (Value, Next), a lone double gives a pair with equal bounds,
        /// and any other result type yields nothing.
        /// </summary>
        private IEnumerable<(double Min, double Max)> SplitRange(IExpressionEvaluatorResult range)
        {
            if (range is SemicolonExpressionEvaluatorResult semicolonresult)
            {
                foreach (var split in SplitRange(semicolonresult.Value))
                {
                    yield return split;
                }

                foreach (var split in SplitRange(semicolonresult.Next))
                {
                    yield return split;
                }
            }
            if (range is RangeExpressionEvaluatorResult rangeResult)
            {
                // Bounds are passed on in the order given, with no check that Value is at most
                // Next.
                yield return (rangeResult.Value.ToDouble(), rangeResult.Next.ToDouble());
            }
            if (range is DoubleExpressionEvaluatorResult doubleResult)
            {
                yield return (doubleResult.ToDouble(), doubleResult.ToDouble());
            }
        }
    }
}

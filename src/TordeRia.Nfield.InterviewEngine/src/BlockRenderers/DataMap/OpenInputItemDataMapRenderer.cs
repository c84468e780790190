/*
 * Records numeric answer constraints in the data map for Number and Alpha open questions, both as
 * plain questions and as items of a compound form. For plain questions, only the Number type adds
 * constraints. Compound items also walk every child block in order and then render the
 * rendering-options constraint of the base block. Constraints come either from a Range expression,
 * split into one (min, max) pair per part, or from a Minimum constraint combined with the maximum
 * from GetRangeConstraintMaximum. When the minimum depends on the interview, a minimum derived
 * from the field's length and fraction is used instead.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapQuestionInputItemRendererDefinition(QuickCodeQuestionType.Number)]
    [DataMapQuestionInputItemRendererDefinition(QuickCodeQuestionType.Alpha)]
    internal class OpenInputItemDataMapRenderer : OpenInputItemRenderer
    {
        public OpenInputItemDataMapRenderer(IOpenBuilderFactory openBuilderFactory, IBlockRendererRegistry blockRendererRegistry, IExpressionEvaluator expressionEvaluator,
            IQuestionDataFactory questionDataFactory, ICurrentAnswerHelper currentAnswerHelper) 
            : base(openBuilderFactory, blockRendererRegistry, expressionEvaluator, questionDataFactory, currentAnswerHelper)
        {
        }

        public override void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
            // Alpha questions reach this renderer too but add no constraint, so nothing is
            // recorded for them here.
            if (block.QuestionType == QuickCodeQuestionType.Number)
            {
                AddNumberConstraints(block, block.Field, context);
            }
        }

        public override async Task RenderCompoundInputItemsAsync(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context, string javaScriptExpression,
            CancellationToken cancellationToken)
        {
            if (block.QuestionType == QuickCodeQuestionType.Number)
            {
                AddNumberConstraints(block, block.ItemDefinition.Field, context);
            }

            // FirstChild is dereferenced without a null check, so a compound item must have at
            // least one child here; children are handled first to last before the options.
            await HandleBlockAsync(block.FirstChild.Element, context, cancellationToken);

            var subBlock = block.FirstChild.NextSibling;
            while (subBlock != null)
            {
                await HandleBlockAsync(subBlock.Element, context, cancellationToken);
                subBlock = subBlock.NextSibling;
            }

            // Options are read from baseBlock, not from the item block whose constraints were
            // added above.
            await RenderUiRenderAndOptionsAsync(baseBlock, context, cancellationToken);
        }

        private async Task RenderUiRenderAndOptionsAsync(IFormItemBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // Handle options
            var uiOptionsBlock = block.GetConstraint<IUserInterfaceOptionsBlock>(InputItemConstraintType.RenderingOptions);
            if (uiOptionsBlock != null)
            {
                await RenderBlockAsync(context, uiOptionsBlock, cancellationToken);
            }
        }

        private void AddNumberConstraints(IInputItemConstraintContainer constraintContainer, IField field, IExecutionContext context)
        {
            // Lower bound derived from the field size, used when the minimum is only known during
            // an interview: for Length 5 and Fraction 2 it is -(10^4 - 1) / 10^2 = -99.99.
            double GetConstraintMinumum()
            {
                return -((Math.Pow(10, field.Length - 1) - 1) / Math.Pow(10, field.Fraction));
            }

            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var rangeBlock = constraintContainer.GetConstraint<IRangeBlock>(InputItemConstraintType.Range);
            // A Range constraint takes precedence: each part becomes its own constraint, and
            // neither the Minimum constraint nor the computed maximum is consulted.
            if (rangeBlock != null)
            {
                var range = _expressionEvaluator.EvaluateArgument(rangeBlock.RangeValue, evaluatorContext);
                var rangeParts = SplitRange(range);
                foreach (var part in rangeParts)
                {
                    var min = part.Item1;
                    var max = part.Item2;
                    dataMapBuilder.AddConstraint(min, max);
                }
                return;
            }

            // Without a Minimum constraint, the lower bound defaults to zero.
            var constraintMinimum = 0d;
            var constraintMaximum = GetRangeConstraintMaximum(constraintContainer, context, field);
            var rangeBlockMinimum = constraintContainer.GetConstraint<IRangeBlock>(InputItemConstraintType.Minimum);
            if (rangeBlockMinimum != null)
            {
                var constraintMinimumRangeResult = _expressionEvaluator.EvaluateArgument(rangeBlockMinimum.RangeValue, evaluatorContext);
                // A minimum that depends on the interview cannot be fixed in the map, so the
                // field-derived lower bound replaces it.
                constraintMinimum = constraintMinimumRangeResult.IsInterviewDependent ? GetConstraintMinumum() : constraintMinimumRangeResult.ToDouble();
            }

            dataMapBuilder.AddConstraint(constraintMinimum, constraintMaximum);
        }

        /// <summary>
        /// Flattens an evaluated range into (min, max) pairs. Semicolon results recurse on Value
        /// and then Next, which keeps their order; a range yields its two ends; a single number n
        /// yields (n, n). For example, a semicolon of 1 and the range 3 to 5 gives (1, 1) and (3,
        /// 5). Any other result type yields nothing, so no constraint is added for it.
        /// </summary>
        private static IEnumerable<(double, double)> SplitRange(IExpressionEvaluatorResult range)
        {
            if (range is SemicolonExpressionEvaluatorResult semicolonresult)
            {
                foreach (var value in SplitRange(semicolonresult.Value))
                {
                    yield return value;
                }
                foreach (var value in SplitRange(semicolonresult.Next))
                {
                    yield return value;
                }
            }

            if (range is RangeExpressionEvaluatorResult rangeResult)
            {
                yield return (rangeResult.Value.ToDouble(), rangeResult.Next.ToDouble());
            }

            if (range is DoubleExpressionEvaluatorResult doubleResult)
            {
                yield return (doubleResult.ToDouble(), doubleResult.ToDouble());
            }
        }
    }
}

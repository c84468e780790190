/*
 * For a multiple-answer Codes question, evaluates the question's Minimum and Maximum range
 * constraints and records them on the data-map builder taken from the execution context, together
 * with whether an answer is required. GetCategoryListConstraints falls back to double.MinValue and
 * double.MaxValue for a missing constraint, so an open side reaches the builder as an extreme
 * bound rather than as no value. Any other question reaching this renderer adds nothing to the
 * builder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapQuestionInputItemRendererDefinition(QuickCodeQuestionType.Codes)]
    internal class CodesInputItemDataMapRenderer : CodesInputItemRenderer
    {
        private IExpressionEvaluator _expressionEvaluator;

        public CodesInputItemDataMapRenderer(IQuestionDataFactory questionDataFactory, IExpressionEvaluator expressionEvaluator)
            : base(questionDataFactory)
        {
            _expressionEvaluator = expressionEvaluator;
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public override void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();

            // Only a Codes question carrying MultipleAnswer gets a constraint; a single-answer
            // question passes through with no builder call.
            if (block.QuestionType == QuickCodeQuestionType.Codes && block.Options.HasFlag(QuestionnaireItemOptions.MultipleAnswer))
            {
                (var min, var max) = GetCategoryListConstraints(context, block);
                // The required flag is the inverse of NoAnswerAllowed; for example, a question
                // with MultipleAnswer and NoAnswerAllowed whose only constraint is Maximum 3 gives
                // AddCodesConstraint(false, double.MinValue, 3).
                dataMapBuilder.AddCodesConstraint(!block.Options.HasFlag(QuestionnaireItemOptions.NoAnswerAllowed), min, max);
            }
        }

        private (double min, double max) GetCategoryListConstraints(IExecutionContext context, IQuestionBlock questionBlock)
        {
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            // These extremes mean "no limit" on that side when the question defines no matching
            // constraint.
            double minValue = Double.MinValue;
            double maxValue = Double.MaxValue;

            var constraintMin = questionBlock.GetConstraint<IRangeBlock>(InputItemConstraintType.Minimum);
            if (constraintMin != null)
            {
                // The range value is an expression, so it is evaluated against the current
                // evaluator context and may depend on variable values at this point of the walk.
                minValue = this._expressionEvaluator.EvaluateArgument(constraintMin.RangeValue, evaluatorContext).ToDouble();
            }

            var constraintMax = questionBlock.GetConstraint<IRangeBlock>(InputItemConstraintType.Maximum);
            if (constraintMax != null)
            {
                maxValue = this._expressionEvaluator.EvaluateArgument(constraintMax.RangeValue, evaluatorContext).ToDouble();
            }

            return (minValue, maxValue);
        }
    }
}

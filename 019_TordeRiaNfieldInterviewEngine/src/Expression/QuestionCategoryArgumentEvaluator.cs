/*
 * Resolves a reference to a category of a question and returns the first element of the matching
 * response block. The category reference may be a literal, or a negative code that takes it from
 * the current repetition or from a loop variable. If no block or no child is found, the result is
 * an empty string.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.QuestionCategory)]
    internal sealed class QuestionCategoryArgumentEvaluator : EvaluatorBase<IQuestionCategoryArgument>
    {
        #region Methods

        protected override IExpressionEvaluatorResult Evaluate(IQuestionCategoryArgument argument,
                                                               IEnumerator<IArgument> argumentEnumerator,
                                                               IEvaluatorContext context,
                                                               IExpressionEvaluatorResult rightHandSide)
        {
            argument.ArgumentNotNull("argument");
            context.ArgumentNotNull("context");
            Unused.Parameters(argumentEnumerator, rightHandSide);
            int questionNumber = argument.QuestionNumber;
            int categoryReferenceValue = argument.CategoryReference;

            // -1 means the current repetition of the executing repeat, or 1 when no repeat is
            // active.
            if (categoryReferenceValue == -1)
            {
                IExecutingBlock currentRepeat = context.CurrentRepeat;
                categoryReferenceValue = currentRepeat != null ? currentRepeat.CurrentRepetition : 1;
            }
            else if (categoryReferenceValue < -1)
            {
                // Codes below -1 hold a variable number: -2 gives variable 0, -5 gives variable 3.
                int loopVariableNumber = Math.Abs(categoryReferenceValue) - 2;
                string loopVariableValue = context.GetVariableValue(loopVariableNumber, 0).ToString();
                StringExpressionEvaluatorResult categoryReferenceResult =
                    new StringExpressionEvaluatorResult(loopVariableValue);
                categoryReferenceValue = (int) categoryReferenceResult.ToDouble();
            }

            IResponseBlock responseBlock = context.FindCategory(questionNumber, categoryReferenceValue);
            // A missing category and a category without a child both fall through to the
            // empty-string result.
            if (responseBlock != null)
            {
                var firstChild = responseBlock.FirstChild;
                if (firstChild != null)
                {
                    return new BlockEvaluatorResult(firstChild.Element);
                }
            }
            return new StringExpressionEvaluatorResult(string.Empty);
        }

        #endregion
    }
}

/*
 * Returns the literal text of a text argument as a string result.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.Text)]
    internal sealed class TextArgumentEvaluator : EvaluatorBase<ITextArgument>
    {
        #region Methods

        protected override IExpressionEvaluatorResult Evaluate(ITextArgument argument,
                                                               IEnumerator<IArgument> argumentEnumerator,
                                                               IEvaluatorContext context,
                                                               IExpressionEvaluatorResult rightHandSide)
        {
            argument.ArgumentNotNull("argument");
            // The enumerator, context and rightHandSide are not read, so only this one argument is
            // consumed.
            return new StringExpressionEvaluatorResult(argument.Text);
        }

        #endregion
    }
}

/*
 * Turns a float literal argument into a numeric result, using only the argument's own value.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.Float)]
    internal sealed class FloatArgumentEvaluator : EvaluatorBase<IFloatArgument>
    {
        #region Methods

        protected override IExpressionEvaluatorResult Evaluate(IFloatArgument argument,
                                                               IEnumerator<IArgument> argumentEnumerator,
                                                               IEvaluatorContext context,
                                                               IExpressionEvaluatorResult rightHandSide)
        {
            argument.ArgumentNotNull("argument");
            // The enumerator is not advanced, so the literal consumes only itself. context and
            // rightHandSide play no part.
            Unused.Parameters(argumentEnumerator, context, rightHandSide);
            // As a double result, the literal is true in a boolean test whenever it is nonzero.
            return new DoubleExpressionEvaluatorResult(argument.Value);
        }

        #endregion
    }
}

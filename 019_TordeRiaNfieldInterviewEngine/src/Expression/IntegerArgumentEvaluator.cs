/*
 * Turns an integer literal argument into a numeric result, using only the argument's own value.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.Integer)]
    internal sealed class IntegerArgumentEvaluator : EvaluatorBase<IIntegerArgument>
    {
        #region Methods

        protected override IExpressionEvaluatorResult Evaluate(IIntegerArgument argument,
                                                               IEnumerator<IArgument> argumentEnumerator,
                                                               IEvaluatorContext context,
                                                               IExpressionEvaluatorResult rightHandSide)
        {
            argument.ArgumentNotNull("argument");
            // The enumerator is not advanced, so the literal consumes only itself. context and
            // rightHandSide play no part.
            Unused.Parameters(argumentEnumerator, context, rightHandSide);
            // The value is converted to double, and ToString prints a whole number without
            // decimals, e.g. 7 as "7".
            return new DoubleExpressionEvaluatorResult(argument.Value);
        }

        #endregion
    }
}

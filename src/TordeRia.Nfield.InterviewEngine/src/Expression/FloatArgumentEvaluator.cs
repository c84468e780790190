/*
 * Turns a float literal into a numeric result pushed on the argument stack. It takes nothing from
 * the stack and does not read the context.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.Float)]
    internal sealed class FloatArgumentEvaluator : EvaluatorBase<IFloatArgument>
    {
        #region Overrides of Evaluator<IFloatArgument>

        protected override void Evaluate(IFloatArgument argument, Stack<IExpressionEvaluatorResult> argumentStack,
            IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(argument, "argument");

            // The literal is stored as a double, so later arithmetic and comparisons see it as a
            // plain number.
            argumentStack.Push(new DoubleExpressionEvaluatorResult(argument.Value));
        }

        #endregion
    }
}

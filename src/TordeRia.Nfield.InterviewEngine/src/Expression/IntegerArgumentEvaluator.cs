/*
 * Turns an integer literal into a numeric result pushed on the argument stack, taking nothing from
 * the stack or the context.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.Integer)]
    internal sealed class IntegerArgumentEvaluator : EvaluatorBase<IIntegerArgument>
    {
        #region Overrides of Evaluator<IIntegerArgument>

        protected override void Evaluate(IIntegerArgument argument, Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(argument, "argument");

            // The value is stored as a double, so integer and float literals compare and calculate
            // alike.
            argumentStack.Push(new DoubleExpressionEvaluatorResult(argument.Value));
        }

        #endregion
    }
}

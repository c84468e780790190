/*
 * Evaluates six argument types the same way: each one yields the number zero, and nothing from the
 * argument, context or enumerator is used.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    /// <summary>
    /// Each attribute adds one entry to the ExpressionEvaluator table, so six argument types share
    /// this class, which is bound only once.
    /// </summary>
    [EvaluatorDefinition(ArgumentType.Default)]
    [EvaluatorDefinition(ArgumentType.Increment)]
    [EvaluatorDefinition(ArgumentType.Reset)]
    [EvaluatorDefinition(ArgumentType.Question)]
    [EvaluatorDefinition(ArgumentType.IsKnown)]
    [EvaluatorDefinition(ArgumentType.CurrentIndex)]
    internal class DefaultArgumentEvaluator : IEvaluator
    {
        public IExpressionEvaluatorResult Evaluate(IArgument argument,
                                                   IEnumerator<IArgument> argumentEnumerator,
                                                   IEvaluatorContext context,
                                                   IExpressionEvaluatorResult rightHandSide)
        {
            // The enumerator is not advanced, so this evaluator consumes no arguments after the
            // current one.
            return new DoubleExpressionEvaluatorResult(0.0);
        }
    }
}

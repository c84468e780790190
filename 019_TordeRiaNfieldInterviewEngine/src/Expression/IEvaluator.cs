/*
 * Evaluates one argument of an expression. It receives the enumerator over the argument sequence,
 * the evaluator context and a right-hand side result that was already evaluated.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    internal interface IEvaluator
    {
        IExpressionEvaluatorResult Evaluate(IArgument argument,
                                            IEnumerator<IArgument> argumentEnumerator,
                                            IEvaluatorContext context,
                                            IExpressionEvaluatorResult rightHandSide);
    }
}

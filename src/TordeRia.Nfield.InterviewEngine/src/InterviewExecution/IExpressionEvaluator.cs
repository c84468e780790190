/*
 * Evaluates parsed expression arguments against an IEvaluatorContext. Each call yields either an
 * IExpressionEvaluatorResult or a question number.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExpressionEvaluator
    {
        IExpressionEvaluatorResult EvaluateExpression(
            IEnumerable<IArgument> expression,
            IEvaluatorContext context);

        /// <summary>
        /// This variant reduces an expression straight to an int question number instead of a
        /// result object.
        /// </summary>
        int EvaluateToQuestionNumber(
            IEnumerable<IArgument> expression,
            IEvaluatorContext context);

        IExpressionEvaluatorResult EvaluateArgument(IArgument argument, IEvaluatorContext context);

        /// <summary>
        /// An array index is evaluated on its own, so an index expression can be resolved
        /// separately from the expression that contains it.
        /// </summary>
        IExpressionEvaluatorResult EvaluateArrayIndex(
            IArgument arrayIndex,
            IEvaluatorContext context);
    }
}

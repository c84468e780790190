/*
 * Declares evaluation of QuickCode arguments against an IEvaluatorContext, and the result type it
 * yields, which converts to double or boolean, exposes integer values and compares with other
 * results.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExpressionEvaluator
    {
        /// <summary>
        /// Works from an enumerator of arguments rather than a single one; rightHandSide carries a
        /// result the caller has already evaluated.
        /// </summary>
        IExpressionEvaluatorResult EvaluateExpression(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide);
        /// <summary>
        /// Because rightHandSide defaults to null, a single argument can be evaluated without
        /// passing one.
        /// </summary>
        IExpressionEvaluatorResult EvaluateArgument(IArgument argument, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide = null);
    }

    public interface IExpressionEvaluatorResult : System.IComparable<IExpressionEvaluatorResult>
    {
        double ToDouble();
        bool ToBoolean();
        IEnumerable<int> Values { get; }
    }
}

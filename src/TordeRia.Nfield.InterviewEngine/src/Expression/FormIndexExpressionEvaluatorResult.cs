/*
 * A numeric result that also carries a following result in Next, in the same shape as the range
 * and semicolon results.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    /// <summary>
    /// Form index result
    /// </summary>
    internal class FormIndexExpressionEvaluatorResult : DoubleExpressionEvaluatorResult
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal FormIndexExpressionEvaluatorResult(double value, IExpressionEvaluatorResult next)
            : base(value)
        {
            Next = next;
        }

        internal IExpressionEvaluatorResult Next { get; private set; }
    }
}

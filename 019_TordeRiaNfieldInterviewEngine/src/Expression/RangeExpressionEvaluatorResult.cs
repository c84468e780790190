/*
 * Represents an inclusive range of integers between two results, printed as "a TO b". Its numeric
 * and boolean values come from the start alone, and Values lists every integer in the range.
 */
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    /// <summary>
    /// Range result
    /// </summary>
    internal class RangeExpressionEvaluatorResult : ExpressionEvaluatorResultBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal RangeExpressionEvaluatorResult(IExpressionEvaluatorResult value, IExpressionEvaluatorResult next)
        {
            Value = value;
            Next = next;
        }

        internal IExpressionEvaluatorResult Value { get; private set; }

        internal IExpressionEvaluatorResult Next { get; private set; }

        public override string ToString()
        {
            // Both Value and Next are dereferenced here, so neither may be null.
            return string.Format(CultureInfo.InvariantCulture, "{0} TO {1}", Value.ToString(), Next.ToString());
        }

        public override double ToDouble()
        {
            return Value.ToDouble();
        }

        public override bool ToBoolean()
        {
            return Value.ToBoolean();
        }

        public override IEnumerable<int> Values
        {
            get
            {
                // Both bounds are truncated to int, and the end is read again on each pass. 2 TO 4
                // yields 2, 3, 4; a start above the end yields nothing.
                for (int i = (int) Value.ToDouble(); i <= (int) Next.ToDouble(); i++)
                {
                    yield return i;
                }
            }
        }
    }
}

/*
 * Chains results into a list separated by semicolons: Value holds one item and Next holds the
 * rest, which may be any result, including another semicolon result. A null Next ends the chain.
 * Values flattens the chain into a single sequence of integers.
 */
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    /// <summary>
    /// Semicolon result
    /// </summary>
    internal class SemicolonExpressionEvaluatorResult : ExpressionEvaluatorResultBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal SemicolonExpressionEvaluatorResult(IExpressionEvaluatorResult value, IExpressionEvaluatorResult next)
        {
            Value = value;
            Next = next;
        }

        internal IExpressionEvaluatorResult Value { get; private set; }

        internal IExpressionEvaluatorResult Next { get; private set; }

        public override string ToString()
        {
            // Prints both parts joined by " ; ". A null Next marks the end, so only the value is printed.
            if (Next == null)
            {
                return Value.ToString();
            }
            return string.Format(CultureInfo.InvariantCulture, "{0} ; {1}", Value.ToString(), Next.ToString());
        }

        public override double ToDouble()
        {
            // The numeric and boolean views use the first item only, e.g. "3 ; 5" gives 3.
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
                // Items come out in chain order: 1 TO 2 ; 5 TO 6 yields 1, 2, 5, 6.
                foreach (int value in Value.Values)
                {
                    yield return value;
                }
                // Next is checked because null ends the chain; Value is not checked and must be
                // set.
                if (Next != null)
                {
                    foreach (int value in Next.Values)
                    {
                        yield return value;
                    }
                }
            }
        }
    }
}

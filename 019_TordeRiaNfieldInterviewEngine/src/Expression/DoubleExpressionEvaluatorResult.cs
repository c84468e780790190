/*
 * Holds one number as an expression result and gives it back as text, as a double or as a boolean.
 */
using System.Globalization;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    /// <summary>
    /// Double result
    /// </summary>
    internal class DoubleExpressionEvaluatorResult : ExpressionEvaluatorResultBase
    {
        private readonly double _value;

        /// <summary>
        /// Constructor
        /// </summary>
        internal DoubleExpressionEvaluatorResult(double value)
        {
            _value = value;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal DoubleExpressionEvaluatorResult(bool value)
        {
            // true is stored as 1 and false as 0, so ToBoolean returns the same truth value.
            _value = value ? 1 : 0;
        }

        public override string ToString()
        {
            // The invariant culture keeps the decimal point fixed, e.g. 2.5 prints as "2.5"
            // whatever the thread culture is.
            return _value.ToString(CultureInfo.InvariantCulture);
        }

        public override double ToDouble()
        {
            return _value;
        }

        public override bool ToBoolean()
        {
            // Any nonzero value counts as true, including negatives and NaN.
            return _value != 0.0;
        }
    }
}

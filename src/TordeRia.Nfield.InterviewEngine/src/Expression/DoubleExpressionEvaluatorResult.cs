/*
 * Wraps an optional double as an expression result. A missing value reads as zero, false and an
 * empty string. All text uses the invariant culture, so 2.5 prints as "2.5" whatever the thread's
 * locale is.
 */
using System;
using System.Globalization;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [ProtoContract]
    internal class DoubleExpressionEvaluatorResult : ExpressionEvaluatorResultBase
    {
        [ProtoMember(1)]
        private readonly double? _value;

        public DoubleExpressionEvaluatorResult() { }

        internal DoubleExpressionEvaluatorResult(double? value)
        {
            _value = value;
        }

        /// <summary>
        /// Maps true to 1 and false to 0, so later numeric comparisons treat the flag as an
        /// ordinary number.
        /// </summary>
        internal DoubleExpressionEvaluatorResult(bool value) : this((double?)(value ? 1 : 0)) {}

        public override string ToString()
        {
            return !_value.HasValue ? string.Empty : _value.Value.ToString(CultureInfo.InvariantCulture);
        }

        public string ToString(string formatString)
        {
            return !_value.HasValue ? string.Empty : _value.Value.ToString(formatString, CultureInfo.InvariantCulture);
        }

        public override double ToDouble()
        {
            return _value ?? 0;
        }

        public override bool ToBoolean()
        {
            // Any nonzero value gives true, so 0.5 is true, while 0 or a missing value is false.
            return _value.HasValue && Convert.ToBoolean(_value.Value);
        }

        public override string JavaScriptRepresentation
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineNumber,
                    _value.HasValue ? _value.Value : 0);
            }
        }
    }
}

/*
 * Wraps a literal or computed text value. Its numeric value is read from a leading number only,
 * and comparisons against other text-valued results are ordinal.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	[ProtoContract]
	internal class StringExpressionEvaluatorResult : ExpressionEvaluatorResultBase
	{
		private const NumberStyles NumberStyle = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;

		[ProtoMember(1)]
		private readonly string _value;

		public static StringExpressionEvaluatorResult CreateInterviewDependentEvaluatorResult(string value)
		{
			// Marks text whose real value is not known yet, such as a "<name>" placeholder.
			return new StringExpressionEvaluatorResult(value) {IsInterviewDependent = true};
		}

		public StringExpressionEvaluatorResult()
		{
		}

		public StringExpressionEvaluatorResult(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value;
		}

		public override double ToDouble()
		{
			// Only a leading number is parsed. "  12.5 kg" gives 12.5, "-3x" gives -3, "1,000"
			// gives 1, and "abc" or ".5" give 0.
			if (!double.TryParse(NumberFormat.Match(ToString()).Value, NumberStyle, CultureInfo.InvariantCulture, out var value))
			{
				return 0;
			}

			return value;
		}

		public override bool ToBoolean()
		{
			return System.Convert.ToBoolean(ToDouble());
		}

		public override string JavaScriptRepresentation => string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineText, ToString());

		public override int CompareTo(IExpressionEvaluatorResult other)
		{
			// Against results that are not text, the base comparison applies.
			if (!(other is StringExpressionEvaluatorResult) && !((other as QuestionDataEvaluatorResult)?.IsTextData ?? false))
			{
				return base.CompareTo(other);
			}

			var result = string.Compare(ToString(), other.ToString(), System.StringComparison.Ordinal);
			if (result != 0)
			{
				return result/System.Math.Abs(result);
			}
			return 0;
		}

		/// <summary>
		/// Matches an optional minus sign and digits, plus an optional fraction that must have
		/// digits after the point.
		/// </summary>
		private static readonly Regex NumberFormat = new Regex(@"^\s*(-?\d+(?:\.\d+)?)", RegexOptions.Compiled);
	}
}

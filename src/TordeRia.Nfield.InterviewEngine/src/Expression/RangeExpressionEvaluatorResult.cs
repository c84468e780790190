/*
 * Holds an inclusive pair of bounds from Value to Next, produced by a range expression. Numeric
 * and boolean use read only the lower bound, while Values enumerates every integer between the
 * truncated bounds.
 */
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	[ProtoContract]
	internal class RangeExpressionEvaluatorResult : ExpressionEvaluatorResultBase
	{
		public RangeExpressionEvaluatorResult()
		{
		}
		internal RangeExpressionEvaluatorResult(IExpressionEvaluatorResult value, IExpressionEvaluatorResult next)
		{
			Value = value;
			Next = next;
		}

		[ProtoMember(1)]
		internal IExpressionEvaluatorResult Value { get; private set; }

		[ProtoMember(2)]
		internal IExpressionEvaluatorResult Next { get; private set; }


		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} to {1}", Value.ToString(), Next.ToString());
		}

		public override double ToDouble()
		{
			return Value.ToDouble();
		}

		public override bool ToBoolean()
		{
			return Value.ToBoolean();
		}

		public override string JavaScriptRepresentation
		{
			get
			{
				if (Value is DoubleExpressionEvaluatorResult && Next is DoubleExpressionEvaluatorResult)
				{
					// Two literal numeric bounds become a single R('low;high') call, so 2 to 4
					// gives R('2;4'). Otherwise Range(a,b) receives the JavaScript form of each
					// bound.
					return string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineRange, string.Format(CultureInfo.InvariantCulture, "{0};{1}", Value.ToString(), Next.ToString()));
				}
				return string.Format(CultureInfo.InvariantCulture, "{0}({1},{2})", JavaScriptMethods.Range, Value.JavaScriptRepresentation, Next.JavaScriptRepresentation);
			}
		}

		public override IEnumerable<int> Values
		{
			get
			{
				// Both bounds are truncated toward zero. A lower bound above the upper bound
				// yields nothing.
				for (int i = (int)Value.ToDouble(); i <= (int)Next.ToDouble(); i++)
				{
					yield return i;
				}
			}
		}

		public override bool IsDefined
		{
			get
			{
				return Value.IsDefined && (Next == null || Next.IsDefined);
			}
		}

		/// <summary>
		/// Returns true as soon as any value falls within [first, last]. An empty sequence returns
		/// false.
		/// </summary>
		public bool IsInRange(IEnumerable<int> values)
		{
			var first = (int)Value.ToDouble();
			var last = (int)Next.ToDouble();

			foreach (var value in values)
			{
				if (first <= value && value <= last)
				{
					return true;
				}
			}

			return false;
		}
	}
}

/*
 * Represents a semicolon-separated list of expression results, built as a chain in which Value
 * holds one item and Next holds the rest. Values and GetValues yield the items of Value first and
 * then those of Next. IsInRange tests membership recursively down the same chain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	[ProtoContract]
	internal class SemicolonExpressionEvaluatorResult : ExpressionEvaluatorResultBase, IRangeEvaluatorResult
	{
		public SemicolonExpressionEvaluatorResult()
		{
		}

		internal SemicolonExpressionEvaluatorResult(IExpressionEvaluatorResult value, IExpressionEvaluatorResult next)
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
			return string.Format(CultureInfo.InvariantCulture, "{0} ; {1}", Value.ToString(), Next.ToString());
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
				// Two literal numbers collapse into one C('a;b') code-list literal. Otherwise the
				// nested SemiColon(a,b) call keeps each side's own JavaScript form.
				if (Value is DoubleExpressionEvaluatorResult && Next is DoubleExpressionEvaluatorResult)
				{
					return string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineCodes, string.Format(CultureInfo.InvariantCulture, "{0};{1}", Value.ToString(), Next.ToString()));
				}
				return string.Format(CultureInfo.InvariantCulture, "{0}({1},{2})", JavaScriptMethods.SemiColon, Value.JavaScriptRepresentation, Next.JavaScriptRepresentation);
			}
		}

		public override IEnumerable<int> Values
		{
			get
			{
				foreach (int value in Value.Values)
				{
					yield return value;
				}

				// Checking Next for null lets a chain end without a tail.
				if (Next != null)
				{
					foreach (int value in Next.Values)
					{
						yield return value;
					}
				}
			}
		}

		public override IEnumerable<int> GetValues(Func<string, int> idToCode)
		{
			foreach (var value in Value.GetValues(idToCode))
			{
				yield return value;
			}

			if (Next != null)
			{
				foreach (var value in Next.GetValues(idToCode))
				{
					yield return value;
				}
			}
		}

		/// <summary>
		/// Nested lists recurse. An id item is translated to a code by idToCode and matched
		/// directly. If that translation gives null, or for any other kind of item, membership
		/// falls back to comparing against the item's Values.
		/// </summary>
		private static bool IsInRange(IExpressionEvaluatorResult result, IEnumerable<int> values, Func<string, int?> idToCode)
		{
			if (result is SemicolonExpressionEvaluatorResult semi)
			{
				return semi.IsInRange(values, idToCode);
			}
			else if (result is IdEvaluatorResult idResult)
			{
				var code = idToCode(idResult.Id);
				if (code != null)
				{
					return values.Any(v => v == code);
				}
			}

			return values.Any(v => result.Values.Any(rv => rv == v));
		}

		public bool IsInRange(IEnumerable<int> values, Func<string, int?> idToCode)
		{
			// The check short-circuits, so Next is tested only when Value has no match.
			return (IsInRange(Value, values, idToCode) || IsInRange(Next, values, idToCode));
		}
	}
}

/*
 * Supplies the names of the client-side JavaScript functions that expression results use to build
 * their JavaScriptRepresentation strings. Every property adds the fixed namespace prefix to a
 * method name through FullMethodName, so a caller gets, for example, "NFIELD.Operators.Add". The
 * Define* properties differ from the rest. They return composite format strings with a {0}
 * placeholder, which callers fill in with string.Format. The operator names are returned bare, and
 * callers append the argument list themselves.
 */
using System.Globalization;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	internal static class JavaScriptMethods
	{
		/// <summary>
		/// This prefix is shared by every generated name, so changing it renames every emitted
		/// function at once.
		/// </summary>
		private const string NfieldNamespace = "NFIELD.Operators";
		/// <summary>
		/// Joins the prefix and the name with a dot using the invariant culture, so the output does
		/// not depend on the server locale. Braces inside methodName pass through unchanged because
		/// they are format arguments, not part of the format string.
		/// </summary>
		private static string FullMethodName(string methodName)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", NfieldNamespace, methodName);
		}
		public static string DefineNumber
		{
			get
			{
				// Yields "NFIELD.Operators.N({0})". The placeholder is unquoted, so the caller's
				// value is emitted as a bare numeric literal.
				return FullMethodName("N({0})");
			}
		}

		public static string DefineText
		{
			get
			{
				// The placeholder sits inside single quotes, so the filled value becomes a
				// JavaScript string literal. The value is inserted exactly as given.
				return FullMethodName("T('{0}')");
			}
		}

		public static string DefineQuestion
		{
			get
			{
				return FullMethodName("Q('{0}')");
			}
		}

		public static string DefineCodes
		{
			get
			{
				return FullMethodName("C('{0}')");
			}
		}

		public static string DefineRange
		{
			get
			{
				// Callers fill this with "low;high", so the bounds 1 and 5 give
				// NFIELD.Operators.R('1;5').
				return FullMethodName("R('{0}')");
			}
		}

		public static string Subtract
		{
			get
			{
				// From here on the names carry no placeholder, and callers such as
				// RangeExpressionEvaluatorResult append "(a,b)" themselves.
				return FullMethodName("Subtract");
			}
		}

		public static string Negate
		{
			get
			{
				return FullMethodName("Negate");
			}
		}

		public static string Not
		{
			get
			{
				return FullMethodName("Not");
			}
		}

		public static string Multiply
		{
			get
			{
				return FullMethodName("Multiply");
			}
		}

		public static string Divide
		{
			get
			{
				return FullMethodName("Divide");
			}
		}

		public static string Add
		{
			get
			{
				return FullMethodName("Add");
			}
		}

		public static string Equal
		{
			get
			{
				return FullMethodName("Equal");
			}
		}

		public static string NotEqual
		{
			get
			{
				return FullMethodName("NotEqual");
			}
		}

		public static string LessOrEqual
		{
			get
			{
				return FullMethodName("LessOrEqual");
			}
		}

		public static string GreaterOrEqual
		{
			get
			{
				return FullMethodName("GreaterOrEqual");
			}
		}

		public static string LessThan
		{
			get
			{
				return FullMethodName("LessThan");
			}
		}

		public static string GreaterThan
		{
			get
			{
				return FullMethodName("GreaterThan");
			}
		}

		public static string And
		{
			get
			{
				return FullMethodName("And");
			}
		}

		public static string Or
		{
			get
			{
				return FullMethodName("Or");
			}
		}

		public static string Code
		{
			get
			{
				return FullMethodName("Code");
			}
		}

		public static string FormField
		{
			get
			{
				return FullMethodName("FormField");
			}
		}

		public static string SemiColon
		{
			get
			{
				return FullMethodName("SemiColon");
			}
		}
		public static string Range
		{
			get
			{
				return FullMethodName("Range");
			}
		}

		public static string StringLength
		{
			get
			{
				return FullMethodName("StringLength");
			}
		}

		public static string StringIndex
		{
			get
			{
				return FullMethodName("StringIndex");
			}
		}

		public static string Substring
		{
			get
			{
				return FullMethodName("Substring");
			}
		}

		public static string StringToLower
		{
			get
			{
				return FullMethodName("StringToLower");
			}
		}

		public static string StringToUpper
		{
			get
			{
				return FullMethodName("StringToUpper");
			}
		}

		public static string StringTrim
		{
			get
			{
				return FullMethodName("StringTrim");
			}
		}

		public static string StringFindMatch
		{
			get
			{
				return FullMethodName("StringFindMatch");
			}
		}

		public static string StringHasMatch
		{
			get
			{
				return FullMethodName("StringHasMatch");
			}
		}

		public static string StringReplace
		{
			get
			{
				return FullMethodName("StringReplace");
			}
		}

		public static string Modulus
		{
			get
			{
				return FullMethodName("Modulus");
			}
		}

		public static string MatrixStatement
		{
			get
			{
				return FullMethodName("MatrixStatement");
			}
		}
	}
}

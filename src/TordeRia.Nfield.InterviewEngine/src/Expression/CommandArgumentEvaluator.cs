/*
 * Evaluates the command operators of interview expressions against a shared stack of evaluator
 * results that earlier evaluation steps have filled. Operands arrive in postfix order, so a
 * handler pops the right-hand operand first and the left-hand one after it, then usually pushes
 * one result back. The constructor maps each ExpressionOperator to a handler, and Evaluate looks
 * up the argument's operator and invokes that handler. When an operand is not defined yet, most
 * handlers do not compute a value. They push either the shared interview-dependent marker or a
 * deferred result built from a JavaScript method name and the operands' JavaScript
 * representations. The date and time handlers parse strings through the injected helper factory,
 * and the other handlers ask the context for answers, categories and random numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Helpers.DateTimeHelpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	/// <summary>
	/// Most handlers are static. The random, repetition, answer-order and random-order handlers are
	/// protected virtual, so a subclass can replace them without touching the dispatch table.
	/// </summary>
	[EvaluatorDefinition(ArgumentType.Command)]
	internal class CommandArgumentEvaluator : EvaluatorBase<ICommandArgument>
	{
		/// <summary>
		/// Dispatch table from operator to handler, filled once in the constructor. An operator
		/// that has no key here makes Evaluate throw KeyNotFoundException from the indexer.
		/// Operators mapped to OperatorNotImplemented throw NotSupportedException when they are
		/// reached.
		/// </summary>
		private readonly IDictionary<ExpressionOperator, Action<Stack<IExpressionEvaluatorResult>, IEvaluatorContext>> _operators;
		/// <summary>
		/// Only the four date and time handlers read this factory. They must be instance methods
		/// because of that, while most other handlers are static.
		/// </summary>
		private readonly IDateTimeHelperFactory _dateTimeHelperFactory;

		public CommandArgumentEvaluator(IDateTimeHelperFactory dateTimeHelperFactory)
		{
			// Range and ToRange share OperatorRange. Equals and NotEqual share EqualityOperator
			// through lambdas that tell it which of the two is being evaluated. The instance
			// handlers placed in the table are bound to this object.
			_operators = new Dictionary<ExpressionOperator, Action<Stack<IExpressionEvaluatorResult>, IEvaluatorContext>>
				{
					{ ExpressionOperator.Subtract, OperatorSubtract },
					{ ExpressionOperator.Negate, OperatorNegate },
					{ ExpressionOperator.Range, OperatorRange },
					{ ExpressionOperator.Semicolon, OperatorSemicolon },
					{ ExpressionOperator.Code, OperatorCode },
					{ ExpressionOperator.Not, OperatorNot },
					{ ExpressionOperator.Multiply, OperatorMultiply },
					{ ExpressionOperator.Divide, OperatorDivide },
					{ ExpressionOperator.Add, OperatorAdd },
					{ ExpressionOperator.Equals, (stack, context) => EqualityOperator(ExpressionOperator.Equals, stack, context) },
					{ ExpressionOperator.NotEqual, (stack, context) => EqualityOperator(ExpressionOperator.NotEqual, stack, context) },
					{ ExpressionOperator.LessThanOrEqual, OperatorLessOrEqual },
					{ ExpressionOperator.GreaterOrEqual, OperatorGreaterOrEqual },
					{ ExpressionOperator.LessThan, OperatorLessThan },
					{ ExpressionOperator.GreaterThan, OperatorGreaterThan },
					{ ExpressionOperator.And, OperatorAnd },
					{ ExpressionOperator.Or, OperatorOr },
					{ ExpressionOperator.QuestionReference, OperatorQuestionReference },
					{ ExpressionOperator.Field, OperatorNotImplemented },
					{ ExpressionOperator.BraceOpen, OperatorNotImplemented },
					{ ExpressionOperator.BraceClose, OperatorNotImplemented },
					{ ExpressionOperator.Random, OperatorRandom },
					{ ExpressionOperator.Repetition, OperatorRepetition },
					{ ExpressionOperator.PictureWidth, OperatorNotImplemented },
					{ ExpressionOperator.PictureHeight,  OperatorNotImplemented },
					{ ExpressionOperator.FormIndex, OperatorFormIndex },
					{ ExpressionOperator.ConjointAListReference, OperatorNotImplemented },
					{ ExpressionOperator.ConjointBListReference, OperatorNotImplemented },
					{ ExpressionOperator.ToRange, OperatorRange },
					{ ExpressionOperator.AnswerOrder, OperatorAnswerOrder },
					{ ExpressionOperator.RandomOrder, OperatorRandomOrder },
					{ ExpressionOperator.FunctionStringLength, OperatorStringLength },
					{ ExpressionOperator.FunctionStringIndex, OperatorStringIndex },
					{ ExpressionOperator.FunctionSubstring, OperatorSubstring },
					{ ExpressionOperator.FunctionStringToLower, OperatorStringToLower },
					{ ExpressionOperator.FunctionStringToUpper, OperatorStringToUpper },
					{ ExpressionOperator.FunctionStringTrim, OperatorStringTrim },
					{ ExpressionOperator.FunctionStringFindMatch, OperatorStringFindMatch },
					{ ExpressionOperator.FunctionStringHasMatch, OperatorStringHasMatch },
					{ ExpressionOperator.MatrixStatement, OperatorMatrixStatement },
					{ ExpressionOperator.FunctionProperty, OperatorProperty },
					{ ExpressionOperator.FunctionPropertyListFilter, OperatorPropertyListFilter },
					{ ExpressionOperator.FunctionJson, OperatorJson },
					{ ExpressionOperator.FunctionDateTimeAdd, OperatorDateTimeAdd },
					{ ExpressionOperator.FunctionDateTimeSpan, OperatorDateTimeSpan },
					{ ExpressionOperator.FunctionDateTimeDayOfWeek, OperatorDateTimeDayOfWeek },
					{ ExpressionOperator.FunctionDateTimeWeekNumber, OperatorDateTimeWeekNumber },
					{ ExpressionOperator.FunctionButton, OperatorButton },
                    { ExpressionOperator.FunctionStringReplace, OperatorStringReplace }
				};
			_dateTimeHelperFactory = dateTimeHelperFactory;
		}

		protected override void Evaluate(ICommandArgument argument, Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			Ensure.ArgumentNotNull(argument, "argument");
			Ensure.ArgumentNotNull(context, "context");

			// The argument stack is not null-checked. A handler pops as many operands as it needs,
			// so the stack must already hold them in the order the expression produced.
			_operators[argument.ExpressionOperator].Invoke(argumentStack, context);
		}

		/// <summary>
		/// Wraps a boolean operation so that its true or false result is pushed as a
		/// DoubleExpressionEvaluatorResult built from the bool. This is the form used by
		/// OperatorNot.
		/// </summary>
		private static void UnaryOperation(Stack<IExpressionEvaluatorResult> argumentStack,
			Func<IExpressionEvaluatorResult, bool> operation, string javaMethod)
		{
			UnaryOperation(argumentStack, value => new DoubleExpressionEvaluatorResult(operation(value)), javaMethod);
		}

		/// <summary>
		/// Wraps a numeric operation, such as negation or string length, into a
		/// DoubleExpressionEvaluatorResult.
		/// </summary>
		private static void UnaryOperation(Stack<IExpressionEvaluatorResult> argumentStack,
			Func<IExpressionEvaluatorResult, double> operation, string javaMethod)
		{
			UnaryOperation(argumentStack, value => new DoubleExpressionEvaluatorResult(operation(value)), javaMethod);
		}

		/// <summary>
		/// Core unary step: it pops one operand and applies the operation only when that operand is
		/// defined. Otherwise it formats "method(operand)" and passes the text to UndefinedResult.
		/// Because only one value is passed, C# picks the single-value overload rather than the
		/// params form, so the formatted text is used unchanged and is not wrapped a second time.
		/// </summary>
		private static void UnaryOperation(Stack<IExpressionEvaluatorResult> argumentStack,
			Func<IExpressionEvaluatorResult, IExpressionEvaluatorResult> operation, string javaMethod)
		{
			IExpressionEvaluatorResult value = argumentStack.Pop();
			argumentStack.Push(value.IsDefined
				? operation(value)
				: UndefinedResult(string.Format(CultureInfo.InvariantCulture, "{0}({1})", javaMethod, value.JavaScriptRepresentation), value));
		}

		/// <summary>
		/// Builds the deferred result for operators with several operands. If any operand depends
		/// on the interview, the shared interview-dependent marker is returned instead. Otherwise
		/// the operands' JavaScript representations are joined with commas in the order the caller
		/// passes them, for example method plus representations "a" and "b" gives "method(a,b)".
		/// Callers pass operands in source order, left operand first.
		/// </summary>
		private static IExpressionEvaluatorResult UndefinedResult(string javaMethod, params IExpressionEvaluatorResult[] values)
		{
			if (values.Exists(v => v.IsInterviewDependent))
			{
				return GeneralEvaluatorResult.InterviewDependentEvaluatorResult;
			}

			string arguments = string.Join(",", values.Select(v => v.JavaScriptRepresentation));
			return new GeneralEvaluatorResult(javaMethod + "(" + arguments + ")");
		}

		/// <summary>
		/// Single-value variant: the caller has already formatted the call text, so the text is
		/// returned as it stands unless the value depends on the interview.
		/// </summary>
		private static IExpressionEvaluatorResult UndefinedResult(string javaMethod, IExpressionEvaluatorResult value)
		{
			if (value.IsInterviewDependent)
			{
				return GeneralEvaluatorResult.InterviewDependentEvaluatorResult;
			}

			return new GeneralEvaluatorResult(javaMethod);
		}

		/// <summary>
		/// The first pop is the right operand and the second is the left, so the operation receives
		/// (left, right) and compares left against right. For example, for 3 &lt; 5 the stack holds
		/// 3 then 5. The step pops 5, then 3, and evaluates 3.CompareTo(5) &lt; 0, which is true,
		/// so a result built from true is pushed.
		/// </summary>
		private static void BinaryRelationalOperation(Stack<IExpressionEvaluatorResult> argumentStack, Func<IComparable<IExpressionEvaluatorResult>, IExpressionEvaluatorResult, bool> operation, string javaMethod)
		{
			var evaluatorResult1 = argumentStack.Pop();
			var evaluatorResult2 = argumentStack.Pop();

			if (!evaluatorResult1.IsDefined || !evaluatorResult2.IsDefined)
			{
				argumentStack.Push(UndefinedResult(javaMethod, evaluatorResult2, evaluatorResult1));
				return;
			}

			var result = new DoubleExpressionEvaluatorResult(operation(evaluatorResult2, evaluatorResult1));
			argumentStack.Push(result);
		}

		/// <summary>
		/// Pops a key and looks it up in the properties of the context's current response block. A
		/// value that parses as a double is pushed as a number, and any other value is pushed as a
		/// string.
		/// </summary>
		private static void OperatorPropertyListFilter(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			IExpressionEvaluatorResult value = argumentStack.Pop();

			if (value.IsInterviewDependent)
			{
				argumentStack.Push(GeneralEvaluatorResult.InterviewDependentEvaluatorResult);
				return;
			}

			var block = context.CurrentResponseBlock;
			var result = block.Properties.GetValueByKey(value.ToString());
			double doubleProperty;

			// No format provider is passed, so this parse follows the current culture.
			if (double.TryParse(result, out doubleProperty))
			{
				argumentStack.Push(new DoubleExpressionEvaluatorResult(doubleProperty));
				return;
			}

			argumentStack.Push(new StringExpressionEvaluatorResult(result.ToString()));
		}

		/// <summary>
		/// As with the relational operators, the right operand comes off the stack first. For 10 -
		/// 4 the step pops 4, then 10, and calls operation(10, 4), which pushes 6. If either
		/// operand is undefined, the deferred call lists the left operand first.
		/// </summary>
		private static void BinaryArithmeticOperation(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context, Func<double, double, IEvaluatorContext, double> operation, string javaMethod)
		{
			IExpressionEvaluatorResult value1 = argumentStack.Pop();
			IExpressionEvaluatorResult value2 = argumentStack.Pop();

			if (!value1.IsDefined || !value2.IsDefined)
			{
				argumentStack.Push(UndefinedResult(javaMethod, value2, value1));
				return;
			}

			var result = new DoubleExpressionEvaluatorResult(operation(value2.ToDouble(), value1.ToDouble(), context));
			argumentStack.Push(result);
		}

		/// <summary>
		/// Pops the upper bound for a random number.
		/// </summary>
		protected virtual void OperatorRandom(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			IExpressionEvaluatorResult expression = argumentStack.Pop();

			// When the bound is not yet known, a random number up to Int32.MaxValue is drawn now.
			// A deferred modulus of that number by the bound expression is pushed, so the final
			// value is reduced once the bound becomes available.
			if (!expression.IsDefined)
			{
				IExpressionEvaluatorResult randomResult = context.GetRandomNumber(Int32.MaxValue);
				argumentStack.Push(new GeneralEvaluatorResult(String.Format(CultureInfo.InvariantCulture, "{0}({1},{2})", JavaScriptMethods.Modulus, randomResult.JavaScriptRepresentation, expression.JavaScriptRepresentation)));
				return;
			}

			// The bound is truncated toward zero, so 7.9 becomes 7.
			var max = (int) expression.ToDouble();
			argumentStack.Push(context.GetRandomNumber(max));
		}

		private static void OperatorSubtract(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			BinaryArithmeticOperation(argumentStack, context, (arg1, arg2, arg3) => arg1 - arg2 , JavaScriptMethods.Subtract);
		}

		private static void OperatorNegate(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			UnaryOperation(argumentStack, arg1 => -arg1.ToDouble(), JavaScriptMethods.Negate);
		}

		private static void OperatorNot(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			UnaryOperation(argumentStack, arg1 => !arg1.ToBoolean(), JavaScriptMethods.Not);
		}

		private static void OperatorMultiply(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			BinaryArithmeticOperation(argumentStack, context, (arg1, arg2, arg3) => arg1 * arg2, JavaScriptMethods.Multiply);
		}

		private static void OperatorDivide(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			// A divisor of zero yields 0 instead of an infinity. For example, 5 / 0 pushes 0 and 6
			// / 3 pushes 2.
			BinaryArithmeticOperation(argumentStack, context, (arg1, arg2, arg3) => Math.Sign(arg2) == 0 ? 0 : arg1 / arg2, JavaScriptMethods.Divide);
		}

		private static void OperatorAdd(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			BinaryArithmeticOperation(argumentStack, context, (arg1, arg2, arg3) => arg1 + arg2, JavaScriptMethods.Add);
		}

		/// <summary>
		/// Pops the right operand first, then the left. If either is undefined, the step pushes a
		/// deferred equal or not-equal call in source order.
		/// </summary>
		private static void EqualityOperator(ExpressionOperator expressionOperator, Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			var evaluatorResult1 = argumentStack.Pop();
			var evaluatorResult2 = argumentStack.Pop();

			if (!(evaluatorResult1.IsDefined && evaluatorResult2.IsDefined))
			{
				IExpressionEvaluatorResult definedResult = UndefinedResult((expressionOperator == ExpressionOperator.Equals)
						? JavaScriptMethods.Equal : JavaScriptMethods.NotEqual, evaluatorResult2, evaluatorResult1);
				argumentStack.Push(definedResult);
				return;
			}

			// When the left operand is an id result, the comparison goes through IsEqualTo with
			// the context, which lets the id be resolved against the interview. The left operand
			// is checked before the right, so if both are id results the left one decides.
			var evaluatorWithIdResult = evaluatorResult2 as IdEvaluatorResult;
			if (evaluatorWithIdResult != null)
			{
				bool equals = evaluatorWithIdResult.IsEqualTo(evaluatorResult1, context);
				argumentStack.Push(new DoubleExpressionEvaluatorResult((expressionOperator == ExpressionOperator.Equals) ? equals : !equals));
				return;
			}

			var evaluatorWithIdResult1 = evaluatorResult1 as IdEvaluatorResult;
			if (evaluatorWithIdResult1 != null)
			{
				var equals = evaluatorWithIdResult1.IsEqualTo(evaluatorResult2, context);
				argumentStack.Push(new DoubleExpressionEvaluatorResult((expressionOperator == ExpressionOperator.Equals) ? equals : !equals));
				return;
			}

			// Plain values fall back to CompareTo, and a comparison of 0 counts as equal. NotEqual
			// simply inverts the outcome.
			bool isEqual = evaluatorResult2.CompareTo(evaluatorResult1) == 0;
			argumentStack.Push(new DoubleExpressionEvaluatorResult((expressionOperator == ExpressionOperator.Equals) ? isEqual : !isEqual));
		}

		private static void OperatorLessOrEqual(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			BinaryRelationalOperation(argumentStack, (arg1, arg2) => arg1.CompareTo(arg2) <= 0, JavaScriptMethods.LessOrEqual);
		}

		private static void OperatorGreaterOrEqual(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			BinaryRelationalOperation(argumentStack, (arg1, arg2) => arg1.CompareTo(arg2) >= 0, JavaScriptMethods.GreaterOrEqual);
		}

		private static void OperatorLessThan(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			BinaryRelationalOperation(argumentStack, (arg1, arg2) => arg1.CompareTo(arg2) < 0, JavaScriptMethods.LessThan);
		}

		private static void OperatorGreaterThan(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			BinaryRelationalOperation(argumentStack, (arg1, arg2) => arg1.CompareTo(arg2) > 0, JavaScriptMethods.GreaterThan);
		}

		/// <summary>
		/// Three-valued AND. The first pop, named leftOperand, is the operand that was pushed last.
		/// </summary>
		private static void OperatorAnd(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			var leftOperand = argumentStack.Pop();
			var rightOperand = argumentStack.Pop();

			// A defined false operand decides the result even if the other operand is undefined.
			// For example, undefined AND 0 pushes 0 at once rather than a deferred call.
			if ((rightOperand.IsDefined && !rightOperand.ToBoolean()) ||
			    (leftOperand.IsDefined && !leftOperand.ToBoolean()))
			{
				argumentStack.Push(new DoubleExpressionEvaluatorResult(0));
				return;
			}

			// No defined operand is false, so any undefined operand leaves the outcome open and a
			// deferred call is pushed. Only two defined true operands reach the final push of 1.
			if (!rightOperand.IsDefined || !leftOperand.IsDefined)
			{
				argumentStack.Push(UndefinedResult(JavaScriptMethods.And, rightOperand, leftOperand));
				return;
			}

			argumentStack.Push(new DoubleExpressionEvaluatorResult(1));
		}

		/// <summary>
		/// Three-valued OR, the mirror image of OperatorAnd.
		/// </summary>
		private static void OperatorOr(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			var evaluatorResult1 = argumentStack.Pop();
			var evaluatorResult2 = argumentStack.Pop();

			// A defined true operand decides the result on its own. For example, undefined OR 1
			// pushes 1, and a deferred call is pushed only when no defined operand is true and at
			// least one is undefined.
			if ((evaluatorResult2.IsDefined && evaluatorResult2.ToBoolean()) ||
			    (evaluatorResult1.IsDefined && evaluatorResult1.ToBoolean()))
			{
				argumentStack.Push(new DoubleExpressionEvaluatorResult(1));
				return;
			}

			if (!evaluatorResult2.IsDefined || !evaluatorResult1.IsDefined)
			{
				argumentStack.Push(UndefinedResult(JavaScriptMethods.Or, evaluatorResult2, evaluatorResult1));
				return;
			}

			argumentStack.Push(new DoubleExpressionEvaluatorResult(0));
		}

		/// <summary>
		/// Pops a question reference and pushes that question's answer, fetched with -1 in the
		/// position where the form-index handlers pass their form index.
		/// </summary>
		private static void OperatorQuestionReference(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			IExpressionEvaluatorResult expression = argumentStack.Pop();

			if (expression.IsInterviewDependent)
			{
				argumentStack.Push(GeneralEvaluatorResult.InterviewDependentEvaluatorResult);
				return;
			}

			int questionNumber;
			var evaluatorWithIdResult = expression as IdEvaluatorResult;
			// An id reference is resolved to a question number through the context. A result of
			// zero or less throws and names the missing id. Any other operand is rounded to an int
			// question number.
			if (evaluatorWithIdResult != null)
			{
				questionNumber = evaluatorWithIdResult.GetQuestionNumber(context);
				if (questionNumber <= 0)
				{
					throw new InvalidOperationException("Question not found: Q{" + evaluatorWithIdResult.Id + "}");
				}
			}
			else
			{
				questionNumber = expression.ToRoundedInt32();
			}

			IExpressionEvaluatorResult evaluatorResult = context.GetAnswer(questionNumber, -1);
			argumentStack.Push(evaluatorResult);
		}

		/// <summary>
		/// Pushes the current repetition number without popping anything from the stack.
		/// </summary>
		protected virtual void OperatorRepetition(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			IExecutingBlock repeatBlock = context.CurrentRepeat;	
			// Outside any repeat block the repetition counts as 1.
			if (repeatBlock == null)
			{
				argumentStack.Push(new DoubleExpressionEvaluatorResult(1));
				return;
			}

			// Repetition 0 pushes a default GeneralEvaluatorResult instead of the number 0.
			if (repeatBlock.CurrentRepetition == 0)
			{
				argumentStack.Push(new GeneralEvaluatorResult());
				return;
			}

			argumentStack.Push(new DoubleExpressionEvaluatorResult(repeatBlock.CurrentRepetition));
		}

		/// <summary>
		/// Code test: it pops the codes to test (value2) and then the subject (value1), and pushes
		/// a CodeExpressionEvaluatorResult. That result carries the subject along with whether the
		/// test matched.
		/// </summary>
		private static void OperatorCode(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			IExpressionEvaluatorResult value2 = argumentStack.Pop();
			IExpressionEvaluatorResult value1 = argumentStack.Pop();

			if (value1.IsDefined && value2.IsDefined)
			{
				// Chained code tests arrive as an earlier CodeExpressionEvaluatorResult. If the
				// earlier test already matched, it is pushed through unchanged. If not, the
				// subject is unwrapped to its current codes so this test runs on the original
				// answer.
				var expressionWithCurrentCode = value1 as CodeExpressionEvaluatorResult;
				if (expressionWithCurrentCode != null)
				{
					if (expressionWithCurrentCode.ToBoolean())
					{
						argumentStack.Push(value1);
						return;
					}

					value1 = expressionWithCurrentCode.CurrentCodes;
				}

				var questionDataEvaluator = value1 as QuestionDataEvaluatorResult;
				if (questionDataEvaluator != null)
				{
					var evaluatorWithIdResult = value2 as IdEvaluatorResult;
					if (evaluatorWithIdResult != null)
					{
						string id = evaluatorWithIdResult.Id;

						// An empty id can never match, so the result is false.
						if (string.IsNullOrEmpty(id))
						{
							argumentStack.Push(new CodeExpressionEvaluatorResult(value1, false));
							return;
						}

						// For a use-button question, the context looks up the button by question
						// number and the rounded answer. The test matches only if that button's id
						// equals the requested id, and a missing button gives no match.
						if (questionDataEvaluator.IsUseButton)
						{
							var useButton = context.FindUseButton(questionDataEvaluator.QuestionNumber, questionDataEvaluator.ToRoundedInt32());
							argumentStack.Push(new CodeExpressionEvaluatorResult(value1, id == useButton?.Id));
							return;
						}

						// Otherwise the step takes the categories whose response code appears
						// among the answer's values. It then checks whether any of them has the
						// requested id, ignoring case.
						var categories = context.AllCategories(questionDataEvaluator.QuestionNumber);
						var ids = categories.Where(c => value1.Values.Any(v => v == c.ResponseCode));

						argumentStack.Push(new CodeExpressionEvaluatorResult(value1, ids.Any(ca => id.Equals(ca.Id, StringComparison.InvariantCultureIgnoreCase))));
						return;
					}

					var rangeEvaluator = value2 as IRangeEvaluatorResult;
					if (rangeEvaluator != null)
					{
						// Categories are loaded lazily, only when the range actually has to
						// resolve a code id. An id that matches no category resolves to response
						// code 0.
						var lazyCategories = new Lazy<IEnumerable<IResponseBlock>>(() => context.AllCategories(questionDataEvaluator.QuestionNumber));
						argumentStack.Push(new CodeExpressionEvaluatorResult(
							value1,
							rangeEvaluator.IsInRange(value1.Values, codeId => lazyCategories.Value.FirstOrDefault(c => codeId.Equals(c.Id, StringComparison.InvariantCultureIgnoreCase))?.ResponseCode ?? 0)));
						return;
					}
				}
			
				// When the subject is not question data, a range is tested directly against the
				// subject's values.
				var evaluatorWithRange = value2 as IRangeEvaluatorResult;
				if (evaluatorWithRange != null)
				{
					argumentStack.Push(new CodeExpressionEvaluatorResult(value1, evaluatorWithRange.IsInRange(value1.Values)));
					return;
				}

				// A question-data operand counts as the single code given by its truncated numeric
				// value. Any other operand supplies its full value list. The test matches when any
				// value is shared, for example subject values {2, 5} against {5} gives true.
				var values = value2 is QuestionDataEvaluatorResult ? new List<int>
                    {
                        (int) value2.ToDouble()
                    }: value2.Values.ToList();

		        argumentStack.Push(new CodeExpressionEvaluatorResult(value1, value1.Values.Any(v1 => values.Any(v2 => v1 == v2))));
				return;
			}

			// If either side is undefined, the step pushes a deferred call with the subject first
			// and the tested codes second.
			argumentStack.Push(UndefinedResult(JavaScriptMethods.Code, value1, value2));
		}

		/// <summary>
		/// Pops the form index and then the question, and pushes that question's answer at the
		/// given form.
		/// </summary>
		private static void OperatorFormIndex(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			IExpressionEvaluatorResult arg = argumentStack.Pop();
			IExpressionEvaluatorResult questionArg = argumentStack.Pop();

			if (questionArg.IsDefined && arg.IsDefined)
			{
				// The index is truncated and then raised to at least 1. For example, 0 or -3
				// become 1, and 2.7 becomes 2.
				var formIndex = (int) arg.ToDouble();

				if (formIndex <= 0)
					formIndex = 1;
				
				argumentStack.Push(context.GetAnswer(questionArg.QuestionNumber, formIndex));
				return;
			}

			argumentStack.Push(UndefinedResult(JavaScriptMethods.FormField, questionArg, arg));
		}

		/// <summary>
		/// Pops in reverse order and builds the pair in source order, so argument1 is the left-hand
		/// side.
		/// </summary>
		private static void OperatorSemicolon(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			var argument2 = argumentStack.Pop();
			var argument1 = argumentStack.Pop();

			if (!argument1.IsDefined || !argument2.IsDefined)
			{
				argumentStack.Push(UndefinedResult(JavaScriptMethods.SemiColon, argument1, argument2));
				return;
			}

			var result = new SemicolonExpressionEvaluatorResult(argument1, argument2);
			argumentStack.Push(result);
		}

		/// <summary>
		/// Serves both Range and ToRange. The bounds are passed to RangeExpressionEvaluatorResult
		/// in source order.
		/// </summary>
		private static void OperatorRange(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			var argument2 = argumentStack.Pop();
			var argument1 = argumentStack.Pop();

			if (!argument1.IsDefined || !argument2.IsDefined)
			{
				argumentStack.Push(UndefinedResult(JavaScriptMethods.Range, argument1, argument2));
				return;
			}

			var result = new RangeExpressionEvaluatorResult(argument1, argument2);
			argumentStack.Push(result);
		}

		/// <summary>
		/// The question operand's defined state is not checked; only its QuestionNumber is used.
		/// The position is truncated to an int before the context returns the answer order.
		/// </summary>
		protected virtual void OperatorAnswerOrder(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			var argument2 = argumentStack.Pop();
			var argument1 = argumentStack.Pop();

			int questionNumber = argument1.QuestionNumber;

			// The undefined branch formats DefineNumber with 0 and passes it to the single-value
			// overload. The deferred text therefore holds no operand list, or the
			// interview-dependent marker when the position depends on the interview.
			argumentStack.Push(argument2.IsDefined
				? context.GetAnswerOrder(questionNumber, (int)argument2.ToDouble())
				: UndefinedResult(string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineNumber, 0), argument2));
		}

		/// <summary>
		/// Same shape as OperatorAnswerOrder, but it asks the context for the display order
		/// instead.
		/// </summary>
		protected virtual void OperatorRandomOrder(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			var argument2 = argumentStack.Pop();
			var argument1 = argumentStack.Pop();

			int questionNumber = argument1.QuestionNumber;

			argumentStack.Push(argument2.IsDefined
				? context.GetDisplayOrder(questionNumber, (int)argument2.ToDouble())
				: UndefinedResult(string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineNumber, 0), argument2));
		}

		/// <summary>
		/// Throws without touching the stack, so the operands of operators mapped here stay on it.
		/// </summary>
		private static void OperatorNotImplemented(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			throw new NotSupportedException();
		}

		private static void OperatorStringLength(Stack<IExpressionEvaluatorResult> argumentStack,
			IEvaluatorContext context)
		{
			// The lambda returns an int, which binds to the double overload, so the length is
			// pushed as a number.
			UnaryOperation(argumentStack, inputStringExpression => inputStringExpression.ToString().Length, JavaScriptMethods.StringLength);
		}

		/// <summary>
		/// Pops the search text and then the text to search. The result is 1-based, ordinal and
		/// case-sensitive. For example, "banana" searched for "nan" gives IndexOf 2 and pushes 3,
		/// and a missing needle gives -1 + 1 = 0.
		/// </summary>
		private static void OperatorStringIndex(Stack<IExpressionEvaluatorResult> argumentStack,
			IEvaluatorContext context)
		{
			var operand = argumentStack.Pop();
			var haystack = argumentStack.Pop();

			if (!operand.IsDefined || !haystack.IsDefined)
			{
				argumentStack.Push(UndefinedResult(JavaScriptMethods.StringIndex, haystack, operand));
				return;
			}

			var needle = operand.ToString();
			var searchString = haystack.ToString();
			argumentStack.Push(new DoubleExpressionEvaluatorResult(searchString.IndexOf(needle, StringComparison.Ordinal)+1));
		}

		/// <summary>
		/// Pops length, then the 1-based start, then the input. A start outside the string or a
		/// length of 0 gives an empty string, and a negative length takes the rest of the string.
		/// </summary>
		private static void OperatorSubstring(Stack<IExpressionEvaluatorResult> argumentStack,
			IEvaluatorContext context)
		{
			var argument1 = argumentStack.Pop();
			var argument2 = argumentStack.Pop();
			var inputStringExpression = argumentStack.Pop();
			if (!argument1.IsDefined || !argument2.IsDefined || !inputStringExpression.IsDefined)
			{
				argumentStack.Push(UndefinedResult(JavaScriptMethods.Substring, inputStringExpression, argument2, argument1));
				return;
			}

			var length = (int) argument1.ToDouble();
			var startAt = (int)argument2.ToDouble() - 1;
			var searchString = inputStringExpression.ToString();

			if (startAt < 0 || startAt >= searchString.Length || length == 0)
				argumentStack.Push(new StringExpressionEvaluatorResult(string.Empty));
			else if (length < 0)
				argumentStack.Push(new StringExpressionEvaluatorResult(searchString.Substring(startAt)));
			else
			{
				// The length is clamped to the characters that remain. For example, "Hello" with
				// start 2 and length 10 gives startAt 1 and length min(10, 4) = 4, which yields
				// "ello".
				length = Math.Min(length, searchString.Length - startAt);
				argumentStack.Push(new StringExpressionEvaluatorResult(searchString.Substring(startAt, length)));
			}
		}

		private static void OperatorStringTrim(Stack<IExpressionEvaluatorResult> argumentStack,
			IEvaluatorContext context)
		{
			// ToTrimmedString is used rather than ToString followed by Trim, so trimming follows
			// that result type's own rules.
			UnaryOperation(argumentStack, inputStringExpression => new StringExpressionEvaluatorResult(inputStringExpression.ToTrimmedString()), JavaScriptMethods.StringTrim);
		}

		private static void OperatorStringToLower(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			UnaryOperation(argumentStack, inputStringExpression => new StringExpressionEvaluatorResult(inputStringExpression.ToString().ToLowerInvariant()), JavaScriptMethods.StringToLower);			
		}

		private static void OperatorStringToUpper(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			UnaryOperation(argumentStack, inputStringExpression => new StringExpressionEvaluatorResult(inputStringExpression.ToString().ToUpperInvariant()), JavaScriptMethods.StringToUpper);
		}

		/// <summary>
		/// Pops the pattern and then the input. It pushes the text of the first regex match, or an
		/// empty string when nothing matches.
		/// </summary>
		private static void OperatorStringFindMatch(Stack<IExpressionEvaluatorResult> argumentStack,
			IEvaluatorContext context)
		{
			var regexp = argumentStack.Pop();
			var inputStringExpression = argumentStack.Pop();
			if (!regexp.IsDefined || !inputStringExpression.IsDefined)
			{
				argumentStack.Push(UndefinedResult(JavaScriptMethods.StringFindMatch, inputStringExpression, regexp));
				return;
			}

			var regexpstring = regexp.ToString();
			var inputString = inputStringExpression.ToString();

			var stringValue = string.Empty;

			// The pattern comes from the expression at run time. An invalid pattern makes
			// Regex.Match throw ArgumentException, which is not caught here.
			var match = Regex.Match(inputString, regexpstring);
			if (match.Success)
			{
				stringValue = match.Value;
			}
			argumentStack.Push(new StringExpressionEvaluatorResult(stringValue));
		}

		/// <summary>
		/// Same operands and pop order as OperatorStringFindMatch, but it pushes whether any match
		/// exists as a boolean-built number.
		/// </summary>
		private static void OperatorStringHasMatch(Stack<IExpressionEvaluatorResult> argumentStack,
			IEvaluatorContext context)
		{
			var regexp = argumentStack.Pop();
			var inputStringExpression = argumentStack.Pop();
			if (!regexp.IsDefined || !inputStringExpression.IsDefined)
			{
				argumentStack.Push(UndefinedResult(JavaScriptMethods.StringHasMatch, inputStringExpression, regexp));
				return;
			}

			var regexpstring = regexp.ToString();
			var inputString = inputStringExpression.ToString();

			argumentStack.Push(new DoubleExpressionEvaluatorResult(Regex.IsMatch(inputString, regexpstring)));
		}

		/// <summary>
		/// Behaves like OperatorFormIndex: the index is truncated and raised to at least 1 before
		/// the answer is fetched. The undefined case uses the matrix-statement method name.
		/// </summary>
		private static void OperatorMatrixStatement(Stack<IExpressionEvaluatorResult> argumentStack,
			IEvaluatorContext context)
		{
			var argument = argumentStack.Pop();
			var questionArg = argumentStack.Pop();

			if (argument.IsDefined && questionArg.IsDefined)
			{
				var formIndex = (int)argument.ToDouble();

				if (formIndex <= 0)
					formIndex = 1;

				argumentStack.Push(context.GetAnswer(questionArg.QuestionNumber, formIndex));
				return;
			}

			argumentStack.Push(UndefinedResult(JavaScriptMethods.MatrixStatement, questionArg, argument));
		}

		/// <summary>
		/// Pops the property name, then the category, then the question. It pushes the named
		/// property of that category as a string, or an empty string when the category or property
		/// is missing.
		/// </summary>
		private static void OperatorProperty(Stack<IExpressionEvaluatorResult> argumentStack,
			IEvaluatorContext context)
		{
			var propertyArg = argumentStack.Pop();
			var propertyCategory = argumentStack.Pop();
			var questionArg = argumentStack.Pop();

			// The question operand forces the interview-dependent marker only when it is a
			// GeneralEvaluatorResult. Any other question result is used directly for its
			// QuestionNumber.
			if (propertyArg.IsInterviewDependent
				|| propertyCategory.IsInterviewDependent
				|| questionArg is GeneralEvaluatorResult && questionArg.IsInterviewDependent)
			{
				argumentStack.Push(GeneralEvaluatorResult.InterviewDependentEvaluatorResult);
				return;
			}

			var questionNumber = questionArg.QuestionNumber;
			// Property names are trimmed and upper-cased, so the lookup key ignores case and
			// surrounding spaces.
			var propertyName = propertyArg.ToTrimmedString().ToUpperInvariant();
			var category = EvaluateCategory(questionNumber, propertyCategory, context);
			// The property is read from the category's BaseResponseBlock, not from the matched
			// block itself.
			category = category != null ? category.BaseResponseBlock : null;
			var propertyResult = category?.Properties?.GetValueByKey(propertyName);
			argumentStack.Push(new StringExpressionEvaluatorResult(propertyResult ?? string.Empty));
		}

		/// <summary>
		/// An id operand finds the category by id. Any other operand is rounded to an int and used
		/// as the response code.
		/// </summary>
		private static IResponseBlock EvaluateCategory(int questionNumber, IExpressionEvaluatorResult categoryArg, IEvaluatorContext context)
		{
			var idEvaluator = categoryArg as IdEvaluatorResult;
			if (idEvaluator != null)
			{
				return context.FindCategory(questionNumber, CategorySearchCriteria.ById(idEvaluator.Id));
			}
			return  context.FindCategory(questionNumber, CategorySearchCriteria.ByCode(categoryArg.ToRoundedInt32()));
		}

        /// <summary>
        /// Pops a JSONPath-style token path and then the JSON text, and selects the token from the
        /// parsed document. Defined state is not checked; both operands are used through ToString.
        /// </summary>
        private static void OperatorJson(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            var propertyNameArg = argumentStack.Pop();
            var jsonArg = argumentStack.Pop();
            var propertyName = propertyNameArg.ToString();
            var json = jsonArg.ToString();
            try
            {                
                var value = JToken.Parse(json).SelectToken(propertyName);
                if (value != null)
                {
                    switch (value.Type)
                    {
                        // Numeric and boolean tokens become numbers, so true becomes 1. Objects,
                        // arrays, null and other token types fall through to the empty-string push
                        // at the end.
                        case JTokenType.Integer:
                        case JTokenType.Boolean:
                        case JTokenType.Float:
                            argumentStack.Push(new DoubleExpressionEvaluatorResult(value.Value<double>()));
                            return;
                        case JTokenType.String:
                        case JTokenType.Date:
                        case JTokenType.TimeSpan:
                        case JTokenType.Guid:
                        case JTokenType.Uri:
                            argumentStack.Push(new StringExpressionEvaluatorResult(value.Value<string>()));
                            return;
                    }
                }
            }
            catch (Newtonsoft.Json.JsonException)
            {
                // A parse or path error yields the interview-dependent marker when either operand
                // depends on the interview, because the text may not be final yet. Otherwise it
                // falls through to an empty string.
                if (propertyNameArg.IsInterviewDependent || jsonArg.IsInterviewDependent)
                {
                    argumentStack.Push(GeneralEvaluatorResult.InterviewDependentEvaluatorResult);
                    return;
                }
            }
            argumentStack.Push(new StringExpressionEvaluatorResult(string.Empty));
        }

        /// <summary>
        /// Pops the seconds and then the date-time string. Parsing of the seconds follows the
        /// current culture.
        /// </summary>
        private void OperatorDateTimeAdd(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            var secondsString = argumentStack.Pop().ToString();
            var dateTimeFormat = argumentStack.Pop().ToString();

            double seconds;

            // When the seconds value does not parse, an empty string is pushed so the stack stays
            // balanced like other operators.
            if (double.TryParse(secondsString, out seconds))
            {
                // The factory parses the date string into a helper. The shifted value is written
                // back into that helper and formatted by it, so the output comes from the same
                // helper that parsed the input.
                var dtHelper = _dateTimeHelperFactory.GetDateTimeHelper(dateTimeFormat);
                dtHelper.DateTimeOffset = dtHelper.DateTimeOffset.AddSeconds(seconds);
                string resultDtString = dtHelper.ToDateTimeString();

                argumentStack.Push(new StringExpressionEvaluatorResult(resultDtString));
            }
            else
            {
                argumentStack.Push(new StringExpressionEvaluatorResult(string.Empty));
            }
        }

        /// <summary>
        /// Pops the second date and then the first, and pushes the first minus the second in
        /// seconds. For example, first 10:00:30 and second 10:00:00 push 30, and swapping them
        /// pushes -30.
        /// </summary>
        private void OperatorDateTimeSpan(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            var dateTimeString2 = argumentStack.Pop().ToString();
            var dateTimeString1 = argumentStack.Pop().ToString();

            var dtHelper1 = _dateTimeHelperFactory.GetDateTimeHelper(dateTimeString1);
            var dtHelper2 = _dateTimeHelperFactory.GetDateTimeHelper(dateTimeString2);

            ValidateDateTimeFormats(dtHelper1, dtHelper2);

            var dtDiff = (dtHelper1.DateTimeOffset - dtHelper2.DateTimeOffset).TotalSeconds;

            argumentStack.Push(new DoubleExpressionEvaluatorResult(dtDiff));

            // Both strings must produce the same helper type and the same UTC offset, otherwise a
            // FormatException is thrown before any difference is taken.
            void ValidateDateTimeFormats(IDateTimeHelper firstDateTimeHelper, IDateTimeHelper secondDateTimeHelper)
            {
                if (!firstDateTimeHelper.GetType().Equals(secondDateTimeHelper.GetType()) || !firstDateTimeHelper.UtcOffset.Equals(secondDateTimeHelper.UtcOffset))
                {
                    throw new FormatException("The provided date times must have the same format, either ISO8601 or Odin and the same offset");
                }
            }
        }

        private void OperatorDateTimeDayOfWeek(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            var dateTimeString = argumentStack.Pop().ToString();
            
            IDateTimeHelper dateTimeHelper = _dateTimeHelperFactory.GetDateTimeHelper(dateTimeString);
            DateTimeOffset dateTimeOffset = dateTimeHelper.DateTimeOffset;

            // DayOfWeek counts Sunday as 0 and Monday as 1 through Saturday as 6. Only Sunday
            // needs changing to give the Monday-first range 1 to 7.
            int iso8601DayOfWeek = (int)dateTimeOffset.DayOfWeek;

            if ((int)dateTimeOffset.DayOfWeek == 0)
            {
                iso8601DayOfWeek = 7;
            }

            argumentStack.Push(new DoubleExpressionEvaluatorResult(iso8601DayOfWeek));
        }

        private void OperatorDateTimeWeekNumber(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {            
            var dateTimeString = argumentStack.Pop().ToString();
            
            IDateTimeHelper dateTimeHelper = _dateTimeHelperFactory.GetDateTimeHelper(dateTimeString);
            DateTimeOffset dateTimeOffset = dateTimeHelper.DateTimeOffset;

            // DateTimeOffset.DateTime is the clock time in the value's own offset, so the week is
            // computed from that wall-clock date with no conversion to UTC.
            var iso8601WeekOfYear = GetIso8601WeekOfYear(dateTimeOffset.DateTime);

            argumentStack.Push(new DoubleExpressionEvaluatorResult(iso8601WeekOfYear));
        }

        /// <summary>
        /// An ISO week belongs to the year that holds its Thursday. FirstFourDayWeek with Monday as
        /// the first day can disagree with that rule for Monday to Wednesday near a year boundary.
        /// Shifting those days forward by three moves them to Thursday to Saturday of the same
        /// week, which then yields the ISO number.
        /// </summary>
        private static int GetIso8601WeekOfYear(DateTime dateTime)
        {
            Calendar calendar = CultureInfo.InvariantCulture.Calendar;
            DayOfWeek day = calendar.GetDayOfWeek(dateTime);
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                dateTime = dateTime.AddDays(3);
            }

            // Return the week of our adjusted day
            return calendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        /// <summary>
        /// Pops a question operand and fetches its answer the way a question reference does, but
        /// with the extra flag set to true. The operand's defined state is not checked.
        /// </summary>
        private static void OperatorButton(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            var argument = argumentStack.Pop();

            var value = context.GetAnswer(argument.QuestionNumber, -1, true);
            argumentStack.Push(value);
        }

        /// <summary>
        /// Pops the replacement, then the search text, then the input, and replaces every
        /// occurrence. String.Replace compares ordinally and is case-sensitive. For example,
        /// "a-b-c" with "-" and "+" gives "a+b+c".
        /// </summary>
        private static void OperatorStringReplace(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            var argument3 = argumentStack.Pop();
            var argument2 = argumentStack.Pop();
            var inputStringExpression = argumentStack.Pop();

            if (!argument3.IsDefined || !argument2.IsDefined || !inputStringExpression.IsDefined)
            {
                argumentStack.Push(UndefinedResult(JavaScriptMethods.StringReplace, inputStringExpression, argument2, argument3));
                return;
            }

            // An empty search text is rejected with a FormatException before Replace is called.
            if(argument2.ToString() == string.Empty)
                throw new FormatException("The provided parameter 'search string' cannot be empty");

            string outputString = inputStringExpression.ToString().Replace(argument2.ToString(),argument3.ToString());

            argumentStack.Push(new StringExpressionEvaluatorResult(outputString));
        }
	}
}

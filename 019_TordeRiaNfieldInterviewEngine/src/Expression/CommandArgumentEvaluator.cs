/*
 * Evaluates operator (command) arguments of an expression by looking up the command's
 * ExpressionOperator in a table of callbacks and running the matching one. Each callback gets its
 * operands by calling back into the shared IExpressionEvaluator with the same argument enumerator,
 * so each call takes the next sub-expression, and the order of those calls decides which operand
 * is which. In the binary helpers the operand evaluated first becomes the right-hand operand and
 * the second becomes the left: pulling 3 then 10 for Subtract gives 10 - 3 = 7. The incoming
 * rightHandSide result is passed through to operand evaluation, while ValueOf and Instance wrap it
 * in a new result that is handed to the following expression.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    /// <summary>
    /// The attribute ties this evaluator to ArgumentType.Command, the argument kind whose
    /// ICommandArgument carries the operator that Evaluate dispatches on.
    /// </summary>
    [EvaluatorDefinition(ArgumentType.Command)]
    internal sealed class CommandArgumentEvaluator : EvaluatorBase<ICommandArgument>
    {
        /// <summary>
        /// Evaluates every operand; successive calls with the same enumerator yield successive
        /// sub-expressions, which is how each handler collects its operands.
        /// </summary>
        private readonly IExpressionEvaluator _expressionEvaluator;
        /// <summary>
        /// Dispatch table from operator to handler, where each handler takes the enumerator, the
        /// context and the incoming right-hand-side result and returns the operator's result. It is
        /// filled once in the constructor and only read afterwards.
        /// </summary>
        private readonly IDictionary<ExpressionOperator, FuncCallback<IEnumerator<IArgument>, IEvaluatorContext, IExpressionEvaluatorResult, IExpressionEvaluatorResult>> _operators;

        public CommandArgumentEvaluator(IExpressionEvaluator expressionEvaluator)
        {
            // Checked up front because every instance handler relies on this evaluator to read its
            // operands; only the static handlers do without it.
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            _expressionEvaluator = expressionEvaluator;
            // Range and To use handlers with identical bodies, ValueOf maps to OperatorCode and
            // Instance to OperatorFormIndex. An operator with no entry here makes the dictionary
            // lookup in Evaluate throw KeyNotFoundException.
            _operators = new Dictionary<ExpressionOperator, FuncCallback<IEnumerator<IArgument>, IEvaluatorContext, IExpressionEvaluatorResult, IExpressionEvaluatorResult>>
                            {
                                {ExpressionOperator.Subtract, OperatorSubtract},
                                {ExpressionOperator.Negate, OperatorNegate},
                                {ExpressionOperator.Range, OperatorRange},
                                {ExpressionOperator.Semicolon, OperatorSemicolon},
                                {ExpressionOperator.ValueOf, OperatorCode},
                                {ExpressionOperator.Not, OperatorNot},
                                {ExpressionOperator.Multiply, OperatorMultiply},
                                {ExpressionOperator.Divide, OperatorDivide},
                                {ExpressionOperator.Add, OperatorAdd},
                                {ExpressionOperator.Equal, OperatorEquals},
                                {ExpressionOperator.NotEqual, OperatorNotEqual},
                                {ExpressionOperator.LessOrEqual, OperatorLessOrEqual},
                                {ExpressionOperator.GreaterOrEqual, OperatorGreaterOrEqual},
                                {ExpressionOperator.LessThan, OperatorLessThan},
                                {ExpressionOperator.GreaterThan, OperatorGreaterThan},
                                {ExpressionOperator.And, OperatorAnd},
                                {ExpressionOperator.Or, OperatorOr},
                                {ExpressionOperator.DomainIndexOf, OperatorNotImplemented},
                                {ExpressionOperator.Current, OperatorNotImplemented},
                                {ExpressionOperator.Level, OperatorNotImplemented},
                                {ExpressionOperator.Element, OperatorNotImplemented},
                                {ExpressionOperator.Exists, OperatorNotImplemented},
                                {ExpressionOperator.Repetition, OperatorRepetition},
                                {ExpressionOperator.HasCharacter, OperatorNotImplemented},
                                {ExpressionOperator.RemoveCharacters, OperatorNotImplemented},
                                {ExpressionOperator.Instance, OperatorFormIndex},
                                {ExpressionOperator.CheckCharacters, OperatorNotImplemented},
                                {ExpressionOperator.Round, OperatorNotImplemented},
                                {ExpressionOperator.To, OperatorToRange},
                                {ExpressionOperator.AnswerList, OperatorNotImplemented},
                                {ExpressionOperator.AnswerCodeForValue, OperatorNotImplemented},
                                {ExpressionOperator.LengthOf, OperatorStringLength},
                                {ExpressionOperator.Substring, OperatorSubstring},
                                {ExpressionOperator.IndexOf, OperatorStringIndex},
                                {ExpressionOperator.ToLower, OperatorStringToLower},
                                {ExpressionOperator.ToUpper, OperatorStringToUpper},
                                {ExpressionOperator.Trim, OperatorStringTrim},
                                {ExpressionOperator.FindMatch, OperatorStringFindMatch},
                                {ExpressionOperator.HasMatch, OperatorStringHasMatch},
                            };
        }

        /// <summary>
        /// Dispatches on argument.ExpressionOperator and returns whatever the handler returns. The
        /// argument and context must not be null, while rightHandSide may be null, as several
        /// handlers pass null for it themselves. The enumerator must sit where the operator's
        /// operands begin, because the handler consumes them from there.
        /// </summary>
        protected override IExpressionEvaluatorResult Evaluate(ICommandArgument argument, IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            Ensure.ArgumentNotNull(argument, "argument");
            Ensure.ArgumentNotNull(context, "context");
            return _operators[argument.ExpressionOperator](argumentEnumerator, context, rightHandSide);
        }

        /// <summary>
        /// Evaluates one operand with rightHandSide passed through, then wraps the bool outcome of
        /// operation in a DoubleExpressionEvaluatorResult, so Not yields the same result type as
        /// the arithmetic operators.
        /// </summary>
        private IExpressionEvaluatorResult UnaryOperation(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide, FuncCallback<IExpressionEvaluatorResult, bool> operation)
        {
            var result = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            return new DoubleExpressionEvaluatorResult(operation(result));
        }

        /// <summary>
        /// Double-valued counterpart used by Negate and LengthOf; LengthOf's int length converts
        /// implicitly to double, which selects this overload rather than the bool one.
        /// </summary>
        private IExpressionEvaluatorResult UnaryOperation(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide, FuncCallback<IExpressionEvaluatorResult, double> operation)
        {
            var result = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            return new DoubleExpressionEvaluatorResult(operation(result));
        }

        /// <summary>
        /// The first operand pulled is the right side and the second the left, and the comparison
        /// goes through the left operand's CompareTo. For LessThan, pulling 5 and then 3 gives
        /// 3.CompareTo(5) &lt; 0, which is true.
        /// </summary>
        private IExpressionEvaluatorResult BinaryRelationalOperation(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide, FuncCallback<IComparable<IExpressionEvaluatorResult>, IExpressionEvaluatorResult, bool> operation)
        {
            var value1 = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var value2 = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            return new DoubleExpressionEvaluatorResult(operation(value2, value1));
        }

        /// <summary>
        /// Both operands are converted to double before operation runs; the context is handed on as
        /// the third argument, though none of the lambdas in this class read it.
        /// </summary>
        private IExpressionEvaluatorResult BinaryArithmeticOperation(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide, FuncCallback<double, double, IEvaluatorContext, double> operation)
        {
            var value1 = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var value2 = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            return new DoubleExpressionEvaluatorResult(operation(value2.ToDouble(), value1.ToDouble(), context));
        }

        /// <summary>
        /// Both operands are evaluated and converted to bool before operation runs, so And and Or
        /// always consume and evaluate both sub-expressions; the conditional in their lambdas only
        /// picks the result.
        /// </summary>
        private IExpressionEvaluatorResult BinaryLogicOperation(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide, FuncCallback<bool, bool, bool> operation)
        {
            var value1 = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var value2 = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            return new DoubleExpressionEvaluatorResult(operation(value2.ToBoolean(), value1.ToBoolean()));
        }

        #region Evaluation methods

        private IExpressionEvaluatorResult OperatorSubtract(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // Because of the swapped argument order in BinaryArithmeticOperation, arg1 is the
            // second operand pulled: pulling 4 then 9 gives 9 - 4 = 5.
            return BinaryArithmeticOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2, arg3) => arg1 - arg2);
        }

        private IExpressionEvaluatorResult OperatorNegate(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return UnaryOperation(argumentEnumerator, context, rightHandSide, arg1 => -arg1.ToDouble());
        }

        private IExpressionEvaluatorResult OperatorNot(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return UnaryOperation(argumentEnumerator, context, rightHandSide, arg1 => !arg1.ToBoolean());
        }

        private IExpressionEvaluatorResult OperatorMultiply(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return BinaryArithmeticOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2, arg3) => arg1 * arg2);
        }

        private IExpressionEvaluatorResult OperatorDivide(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // A zero divisor yields 0 instead of infinity or NaN: pulling 0 then 7 gives 0, while
            // pulling 2 then 7 gives 3.5.
            return BinaryArithmeticOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2, arg3) => arg2 == 0 ? 0 : arg1/arg2);
        }

        private IExpressionEvaluatorResult OperatorAdd(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return BinaryArithmeticOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2, arg3) => arg1 + arg2);
        }

        private IExpressionEvaluatorResult OperatorEquals(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return BinaryRelationalOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2) => arg1.CompareTo(arg2) == 0);
        }

        private IExpressionEvaluatorResult OperatorNotEqual(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return BinaryRelationalOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2) => arg1.CompareTo(arg2) != 0);
        }

        private IExpressionEvaluatorResult OperatorLessOrEqual(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return BinaryRelationalOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2) => arg1.CompareTo(arg2) <= 0);
        }

        private IExpressionEvaluatorResult OperatorGreaterOrEqual(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return BinaryRelationalOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2) => arg1.CompareTo(arg2) >= 0);
        }

        private IExpressionEvaluatorResult OperatorLessThan(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return BinaryRelationalOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2) => arg1.CompareTo(arg2) < 0);
        }

        private IExpressionEvaluatorResult OperatorGreaterThan(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            return BinaryRelationalOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2) => arg1.CompareTo(arg2) > 0);
        }

        private IExpressionEvaluatorResult OperatorAnd(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // Returns the left operand's value only when the left is true, otherwise false, which
            // is the same truth table as a logical AND.
            return BinaryLogicOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2) => arg1 ? arg2 : false);
        }

        private IExpressionEvaluatorResult OperatorOr(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // A true left operand gives true, otherwise the right operand's value, which is the
            // truth table of a logical OR.
            return BinaryLogicOperation(argumentEnumerator, context, rightHandSide, (arg1, arg2) => arg1 ? true : arg2);
        }

        private static IExpressionEvaluatorResult OperatorRepetition(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            var block = context.CurrentRepeat;
            // Outside any repeat block the repetition number is 1; inside one it is the block's
            // CurrentRepetition. No operands are read from the enumerator here.
            return new DoubleExpressionEvaluatorResult(block == null ? 1 : block.CurrentRepetition);
        }

        private IExpressionEvaluatorResult OperatorCode(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // The identifier is evaluated with a null right-hand side, so the incoming context
            // does not reach it.
            var identifierExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, null);
            var valueOfResult = new CodeExpressionEvaluatorResult(identifierExpression, rightHandSide);
            // The next sub-expression is evaluated with the identifier and the previous right-hand
            // side wrapped together, and its result is returned as the result of ValueOf.
            var result = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, valueOfResult);
            return result;
        }

        private IExpressionEvaluatorResult OperatorFormIndex(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            var identifierExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, null);
            // Same pattern as OperatorCode, except the first operand is converted to a double form
            // index before being wrapped with the incoming right-hand side.
            var valueOfResult = new FormIndexExpressionEvaluatorResult(identifierExpression.ToDouble(), rightHandSide);
            var result = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, valueOfResult);
            return result;
        }
        
        private IExpressionEvaluatorResult OperatorSemicolon(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // Both operands are evaluated with a null right-hand side, so an incoming
            // rightHandSide is ignored, and the second one pulled is passed to the constructor
            // first.
            var leftResult = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, null);
            var rightResult = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, null);
            var range = new SemicolonExpressionEvaluatorResult(rightResult, leftResult);
            return range;
        }

        private IExpressionEvaluatorResult OperatorToRange(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // Same shape as OperatorRange: the incoming right-hand side is ignored and the result
            // is a RangeExpressionEvaluatorResult built from the second operand pulled, then the
            // first.
            var leftResult = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, null);
            var rightResult = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, null);
            var range = new RangeExpressionEvaluatorResult(rightResult, leftResult);
            return range;
        }

        private IExpressionEvaluatorResult OperatorRange(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // The incoming right-hand side is dropped; the constructor receives the second operand
            // pulled first, matching the left-then-right order used in the arithmetic helpers.
            var leftResult = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, null);
            var rightResult = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, null);
            var range = new RangeExpressionEvaluatorResult(rightResult, leftResult);
            return range;
        }

        private static IExpressionEvaluatorResult OperatorNotImplemented(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            throw new NotImplementedException();
        }

        private IExpressionEvaluatorResult OperatorStringLength(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // The operand is turned into text with ToString and its character count is returned as
            // a number.
            return UnaryOperation(argumentEnumerator, context, rightHandSide, inputStringExpression => inputStringExpression.ToString().Length);
        }

        private IExpressionEvaluatorResult OperatorStringIndex(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // The first operand pulled is the text to look for and the second is the text to
            // search in.
            var matchStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var inputStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var inputString = inputStringExpression.ToString();
            var matchString = matchStringExpression.ToString();
            // Ordinal search with a 1-based result and 0 when not found, since IndexOf returns -1
            // on a miss. Searching "abcd" for "c" gives 2 + 1 = 3; an empty search string gives 1.
            return new DoubleExpressionEvaluatorResult(inputString.IndexOf(matchString, StringComparison.Ordinal) + 1);
        }

        private IExpressionEvaluatorResult OperatorSubstring(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // Operands arrive in the order length, start position, input text.
            var charLenExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var charFromExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var inputStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            // The start position is 1-based and converted here to 0-based; fractional numbers are
            // truncated by the int cast.
            var charFrom = (int)charFromExpression.ToDouble() - 1;
            var charLen = (int)charLenExpression.ToDouble();
            var inputString = inputStringExpression.ToString();
            // The start is clamped into the string: for "hello" a start of 9 becomes index 4 and a
            // start of 0 becomes index 0. For an empty input Length - 1 is -1, and the Max step
            // then lifts it to 0.
            charFrom = Math.Min(charFrom, inputString.Length - 1);
            charFrom = Math.Max(charFrom, 0);
            // The length is cut so the substring ends at the end of the input: "hello" with start
            // 2 and length 10 gives index 1 and length 4, producing "ello". An empty input gets
            // length 0 and yields an empty string.
            if (inputString.Length < charFrom + charLen)
            {
                charLen = inputString.Length - charFrom;
            }
            // A negative length is not clamped by the steps above, so String.Substring throws
            // ArgumentOutOfRangeException for it.
            var result = inputString.Substring(charFrom, charLen);
            return new StringExpressionEvaluatorResult(result);
        }

        private IExpressionEvaluatorResult OperatorStringTrim(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            var inputStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var inputString = inputStringExpression.ToString();
            // String.Trim removes leading and trailing white space only; inner spaces stay.
            var result = inputString.Trim();
            return new StringExpressionEvaluatorResult(result);
        }

        /// <summary>
        /// The attribute suppresses code-analysis rule CA1308 for this method, which lowercases
        /// text.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private IExpressionEvaluatorResult OperatorStringToLower(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            var inputStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            // Lowercasing uses the invariant culture, so the result does not depend on the culture
            // of the machine running the interview.
            return new StringExpressionEvaluatorResult(inputStringExpression.ToString().ToLower(CultureInfo.InvariantCulture));
        }

        private IExpressionEvaluatorResult OperatorStringToUpper(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            var inputStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            // Uppercasing uses the invariant culture for the same reason as the lowercase
            // operator.
            return new StringExpressionEvaluatorResult(inputStringExpression.ToString().ToUpper(CultureInfo.InvariantCulture));
        }

        private IExpressionEvaluatorResult OperatorStringFindMatch(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            // The first operand pulled is the regular expression pattern and the second is the
            // input text.
            var patternStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var inputStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var result = string.Empty;
            // Only the first match is returned; with no match the result is the empty string. An
            // invalid pattern makes Regex.Match throw ArgumentException.
            var match = Regex.Match(inputStringExpression.ToString(), patternStringExpression.ToString());
            if (match.Success)
                result = match.Value;
            return new StringExpressionEvaluatorResult(result);
        }

        private IExpressionEvaluatorResult OperatorStringHasMatch(IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            var patternStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            var inputStringExpression = _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide);
            // Returns whether the pattern matches anywhere in the input, wrapped in a
            // DoubleExpressionEvaluatorResult like the other bool results; operands arrive as
            // pattern first, then input.
            var result = Regex.IsMatch(inputStringExpression.ToString(), patternStringExpression.ToString());
            return new DoubleExpressionEvaluatorResult(result);
        }

        #endregion
    }
}

/*
 * A valueless result that carries optional script text. The shared
 * InterviewDependentEvaluatorResult instance marks values that depend on the running interview,
 * and it reads as 1 numerically.
 */
using System.Globalization;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [ProtoContract]
    internal sealed class GeneralEvaluatorResult : ExpressionEvaluatorResultBase
    {
        public static readonly GeneralEvaluatorResult InterviewDependentEvaluatorResult = new GeneralEvaluatorResult
            {
                IsInterviewDependent = true
            };

        private readonly string _javaScriptExpression;

        public GeneralEvaluatorResult() {}

        public GeneralEvaluatorResult(string javaScriptExpression)
        {
            _javaScriptExpression = javaScriptExpression;
        }

        public override string ToString()
        {
            return string.Empty;
        }

        public override double ToDouble()
        {
            return IsInterviewDependent ? 1 : 0;
        }

        public override bool ToBoolean()
        {
            // Always true, whether or not the result is interview dependent.
            return true;
        }

        [ProtoMember(1)]
        public override bool IsDefined { get; protected set; }

        public override string JavaScriptRepresentation
        {
            get
            {
                // Without script text, a literal 0 is emitted.
                return _javaScriptExpression ?? string.Format(CultureInfo.InvariantCulture,
                    JavaScriptMethods.DefineNumber, 0);
            }
        }
    }
}

/*
 * Represents a whole form question as an expression result. It keeps the question's data entries
 * and number, but as a number or truth value it is always zero, false and empty. Only
 * QuestionNumber and the script text carry information.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [ProtoContract]
    internal class FormQuestionEvaluatorResult : ExpressionEvaluatorResultBase
    {
        private readonly IQuestionData[] _questionData;

        private readonly int _questionNumber;

        public FormQuestionEvaluatorResult() {}

        #region .ctor

        public FormQuestionEvaluatorResult(IQuestionData[] questionData, int questionNumber)
        {
            _questionData = questionData;
            _questionNumber = questionNumber;
        }

        #endregion

        #region Overrides of ExpressionEvaluatorResultBase

        public override double ToDouble()
        {
            return 0;
        }

        public override bool ToBoolean()
        {
            return false;
        }

        public override IEnumerable<int> Values
        {
            // Yields no codes even though the result counts as defined, because the base IsDefined
            // is true whenever the result is not interview dependent.
            get { return Enumerable.Empty<int>(); }
        }

        #endregion

        public override string JavaScriptRepresentation
        {
            get
            {
                // Joins each entry's script text with commas into an array literal, so two entries
                // a and b give [a,b].
                return string.Format(CultureInfo.InvariantCulture, "[{0}]",
                    string.Join(",", _questionData.Select(d => d.JavaScriptRepresentation)));
            }
        }

        public override int QuestionNumber
        {
            get { return _questionNumber; }
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}

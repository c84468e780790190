/*
 * Carries an identifier as an expression result; numerically it is zero and false, and it cannot
 * produce script text. IsEqualTo matches the id against three things: another id, the use button
 * selected by a question's value, or the categories that a question's answer codes select.
 * GetQuestionNumber resolves the id to a question through the context.
 */
using System;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [ProtoContract]
    internal class IdEvaluatorResult : ExpressionEvaluatorResultBase
    {
        [ProtoMember(1)]
        private readonly string _id;

        #region .ctor

        public IdEvaluatorResult()
        {
            
        }

        public IdEvaluatorResult(string id)
        {
            _id = id;
        }

        #endregion

        public string Id
        {
            get { return _id; }
        }

        #region Overrides of ExpressionEvaluatorResultBase

        public override string JavaScriptRepresentation
        {
            get { throw new NotSupportedException(); }
        }

        public override bool ToBoolean()
        {
            return false;
        }

        public override double ToDouble()
        {
            return 0;
        }

        public override string ToString()
        {
            return _id;
        }

        public override IEnumerable<int> GetValues(Func<string, int> idToCode)
        {
            // Yields exactly one code, whatever the mapping returns for this id.
            yield return idToCode(_id);
        }

        #endregion

        public bool IsEqualTo(IExpressionEvaluatorResult expressionEvaluatorResult, IEvaluatorContext context)
        {
            var questionDataResult = expressionEvaluatorResult as QuestionDataEvaluatorResult;

            if (questionDataResult != null)
            {
                if (questionDataResult.IsUseButton)
                {
                    var useButton = context.FindUseButton(questionDataResult.QuestionNumber, questionDataResult.ToRoundedInt32());
                    // The comparison is case-sensitive; if no use button is found, only a null id
                    // matches.
                    return _id == (useButton != null ? useButton.Id : null);
                }

                var categories = context.AllCategories(questionDataResult.QuestionNumber, false);
                var fieldCategories = categories.Where(c => questionDataResult.Values.Any(v => v == c.ResponseCode));
                // Answer codes select categories, and their ids are then matched ignoring case.
                // With answer codes {2} and category 2 named no, the id NO matches.
                return fieldCategories.Any(ca => _id.Equals(ca.Id, StringComparison.InvariantCultureIgnoreCase));
            }
            var idResult = expressionEvaluatorResult as IdEvaluatorResult;
            // Another id matches only when the strings are exactly equal, case-sensitively.
            return idResult != null && _id == idResult._id;
        }

        public int GetQuestionNumber(IEvaluatorContext context)
        {
            int questionNumber;
            // Returns whatever the lookup writes, whether or not it succeeded.
            context.TryGetQuestionNumberById(_id, out questionNumber);

            return questionNumber;
        }
    }
}

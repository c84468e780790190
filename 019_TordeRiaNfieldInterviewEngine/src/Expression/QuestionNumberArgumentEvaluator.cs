/*
 * Looks up the answer to a question by its number and returns it as a string result.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.QuestionNumber)]
    internal sealed class QuestionNumberArgumentEvaluator : EvaluatorBase<IQuestionNumberArgument>
    {
        #region Methods

        protected override IExpressionEvaluatorResult Evaluate(IQuestionNumberArgument argument,
                                                               IEnumerator<IArgument> argumentEnumerator,
                                                               IEvaluatorContext context,
                                                               IExpressionEvaluatorResult rightHandSide)
        {
            argument.ArgumentNotNull("argument");
            // context is checked because the lookup goes through it.
            context.ArgumentNotNull("context");
            Unused.Parameter(argumentEnumerator);
            // rightHandSide is passed to GetAnswer along with the question number. The enumerator
            // is not advanced, so no further arguments are consumed.
            return new StringExpressionEvaluatorResult(context.GetAnswer(argument.QuestionNumber, rightHandSide));
        }

        #endregion
    }
}

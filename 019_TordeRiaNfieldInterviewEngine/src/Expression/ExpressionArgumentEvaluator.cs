/*
 * Evaluates a nested expression argument by passing the nested argument sequence back to the
 * shared expression evaluator. Nested expressions therefore recurse through the same dispatch by
 * argument type.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.Expression)]
    internal sealed class ExpressionArgumentEvaluator : EvaluatorBase<IExpressionArgument>
    {
        #region Constructors and Destructors

        public ExpressionArgumentEvaluator(IExpressionEvaluator expressionEvaluator)
        {
            // The evaluator is checked at construction because every call to Evaluate depends on
            // it.
            expressionEvaluator.ArgumentNotNull("expressionEvaluator");
            _expressionEvaluator = expressionEvaluator;
        }

        #endregion

        #region Methods

        protected override IExpressionEvaluatorResult Evaluate(IExpressionArgument argument,
                                                               IEnumerator<IArgument> argumentEnumerator,
                                                               IEvaluatorContext context,
                                                               IExpressionEvaluatorResult rightHandSide)
        {
            argument.ArgumentNotNull("argument");
            // A fresh enumerator over the nested expression is used, so the outer
            // argumentEnumerator stays where it is. rightHandSide is passed through unchanged.
            return _expressionEvaluator.EvaluateExpression(argument.Expression.GetEnumerator(),
                                                           context,
                                                           rightHandSide);
        }

        #endregion

        #region Fields

        private readonly IExpressionEvaluator _expressionEvaluator;

        #endregion
    }
}

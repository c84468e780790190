/*
 * Evaluates a nested sub-expression by handing its argument list back to the expression evaluator
 * and pushing the result. First it charges the sub-expression's Command arguments to a counter
 * taken from the context, and it aborts at the configured kill limit. The nested evaluation is
 * timed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.Expression)]
    internal sealed class ExpressionArgumentEvaluator : EvaluatorBase<IExpressionArgument>
    {
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IInterviewingMetrics _interviewingMetrics;

        public ExpressionArgumentEvaluator(IExpressionEvaluator expressionEvaluator,
            IInterviewingMetrics interviewingMetrics)
        {
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            Ensure.ArgumentNotNull(interviewingMetrics, "interviewingMetrics");

            _expressionEvaluator = expressionEvaluator;
            _interviewingMetrics = interviewingMetrics;
        }

        protected override void Evaluate(IExpressionArgument argument, Stack<IExpressionEvaluatorResult> argumentStack,
            IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(argument, "argument");

            var counter = context.GetExpressionEvaluateCounter();

            // Only Command entries count, and they are charged before evaluation. Deeper nested
            // expressions are charged again when they reach this evaluator.
            counter.IncrementCount(argument.Expression.Count(a => a.ArgumentType == ArgumentType.Command));

            // The check is inclusive. With a limit of 1000 and a count of 995, a sub-expression
            // with five commands brings the count to 1000 and throws before anything is evaluated.
            if (counter.Count >= _interviewingMetrics.Limits.ExpressionInstructionCountKill)
                throw new ExceededMetricThresholdException(
                    String.Format("Expression instruction count {0} reached", counter.Count),
                    "ExpressionInstructionCount", counter.Count,
                    TimeSpan.FromMilliseconds(counter.ElapsedMilliseconds));

            counter.StartTimer();
            try
            {
                argumentStack.Push(_expressionEvaluator.EvaluateExpression(argument.Expression, context));
            }
            finally
            {
                // The timer is stopped in finally so it does not keep running after an evaluation
                // that throws.
                counter.StopTimer();
            }
        }
    }
}

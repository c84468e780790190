/*
 * Variant of the command argument evaluator used while generating a data map, where results that
 * need a live interview cannot be computed. The random and ordering operators take their arguments
 * off the stack and push the interview-dependent marker instead of a value. Repetition tells the
 * context about the repetition with false before running the normal handling.
 */
using TordeRia.Nfield.InterviewEngine.Helpers.DateTimeHelpers;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression.DataMap
{
    [EvaluatorDataMapDefinition(ArgumentType.Command)]
    internal class CommandArgumentDataMapEvaluator : CommandArgumentEvaluator
    {
        public CommandArgumentDataMapEvaluator(IDateTimeHelperFactory dateTimeHelperFactory)
            : base(dateTimeHelperFactory)
        {
        }

        protected override void OperatorRandom(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            // One argument is removed so the stack stays balanced with the single marker pushed.
            argumentStack.Pop();

            argumentStack.Push(GeneralEvaluatorResult.InterviewDependentEvaluatorResult);
        }

        protected override void OperatorAnswerOrder(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            // Two arguments are removed before one marker is pushed.
            argumentStack.Pop();
            var questionNumber = argumentStack.Pop().QuestionNumber;

            argumentStack.Push(GeneralEvaluatorResult.InterviewDependentEvaluatorResult);
        }

        protected override void OperatorRandomOrder(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            // Random order gets the same two-argument handling as answer order.
            OperatorAnswerOrder(argumentStack, context);
        }

        protected override void OperatorRepetition(Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            // The context is notified before the base operator runs.
            context.NotifyRepetition(false);
            base.OperatorRepetition(argumentStack, context);
        }
    }
}

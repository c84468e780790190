/*
 * Evaluates a variable reference by looking up the variable's definition and stored value in the
 * evaluator context, then wrapping the value as a number, block or string result. For array
 * variables the element index is evaluated first through the shared expression evaluator. It comes
 * from the argument's own index expression when one exists, otherwise from the arguments that
 * follow in the enumerator.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.VariableReference)]
    internal class VariableReferenceArgumentEvaluator : EvaluatorBase<IVariableReferenceArgument>
    {
        private readonly IExpressionEvaluator _expressionEvaluator;

        public VariableReferenceArgumentEvaluator(IExpressionEvaluator expressionEvaluator)
        {
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");

            _expressionEvaluator = expressionEvaluator;
        }


        protected override IExpressionEvaluatorResult Evaluate(
            IVariableReferenceArgument argument, IEnumerator<IArgument> argumentEnumerator, IEvaluatorContext context, IExpressionEvaluatorResult rightHandSide)
        {
            Ensure.ArgumentNotNull(argument, "argument");
            Ensure.ArgumentNotNull(context, "context");

            IVariableDefinition variableDefinition = context.GetVariableDefinition(argument.Index);
            int arrayIndex = 0;
            // An ArrayLength of zero marks a scalar variable, so the index stays 0.
            if (variableDefinition.ArrayLength > 0)
            {
                // Without an explicit index, the index is read from the following arguments, which
                // advances the caller's enumerator past them.
                IExpressionEvaluatorResult arrayIndexResult = argument.ArrayIndex == null ?
                    _expressionEvaluator.EvaluateExpression(argumentEnumerator, context, rightHandSide) :
                    _expressionEvaluator.EvaluateArgument(argument.ArrayIndex, context, rightHandSide);

                // The cast truncates toward zero, so an index result of 2.7 selects element 2.
                arrayIndex = (int)arrayIndexResult.ToDouble();
            }

            object variableValue = context.GetVariableValue(argument.Index, arrayIndex);

            if (variableDefinition.VariableType == VariableType.Number)
            {
                // Number variables are expected to hold a boxed double; the cast unboxes it
                // directly.
                return new DoubleExpressionEvaluatorResult((double)variableValue);
            }
            var block = variableValue as IBlock;
            if (block != null)
            {
                return new BlockEvaluatorResult(block);
            }
            return new StringExpressionEvaluatorResult(variableValue.ToString());
        }
    }
}

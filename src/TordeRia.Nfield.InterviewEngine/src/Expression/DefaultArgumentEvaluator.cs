/*
 * Supplies a fallback evaluator for seven argument types, among them Undefined, Field and
 * QuestionFormItem. For each of them it pushes a numeric zero result and reads neither the
 * argument nor the context, so it skips the type and null checks that EvaluatorBase makes.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EvaluatorDefinition(ArgumentType.Undefined)]
    [EvaluatorDefinition(ArgumentType.Character)]
    [EvaluatorDefinition(ArgumentType.Field)]
    [EvaluatorDefinition(ArgumentType.FormItemDefinition)]
    [EvaluatorDefinition(ArgumentType.ControlType)]
    [EvaluatorDefinition(ArgumentType.TransposeType)]
    [EvaluatorDefinition(ArgumentType.QuestionFormItem)]
    internal class DefaultArgumentEvaluator : IEvaluator
    {
        #region Implementation of IEvaluator

        public void Evaluate(IArgument argument, Stack<IExpressionEvaluatorResult> argumentStack,
            IEvaluatorContext context)
        {
            argumentStack.Push(new DoubleExpressionEvaluatorResult(0));
        }

        #endregion
    }
}

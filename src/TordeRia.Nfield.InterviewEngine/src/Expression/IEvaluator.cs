/*
 * Declares one evaluation step that takes an argument and works on a shared stack of results
 * within an evaluator context.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    internal interface IEvaluator
    {
        void Evaluate(IArgument argument, Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context);
    }
}

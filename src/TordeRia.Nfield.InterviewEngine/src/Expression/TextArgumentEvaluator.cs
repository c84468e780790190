/*
 * Turns a literal text argument into a string result on the evaluation stack. The context is not
 * consulted, so the result depends only on the argument's text.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	[EvaluatorDefinition(ArgumentType.Text)]
	internal sealed class TextArgumentEvaluator : EvaluatorBase<ITextArgument>
	{
		protected override void Evaluate(ITextArgument argument, Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			Ensure.ArgumentNotNull(argument, "argument");
			argumentStack.Push(new StringExpressionEvaluatorResult(argument.Text));
		}
	}
}

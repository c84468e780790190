/*
 * Pushes a text-block argument as a block result without flattening it, leaving its document
 * structure to whatever consumes the BlockEvaluatorResult; the context is unused.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	[EvaluatorDefinition(ArgumentType.TextBlock)]
	internal class TextBlockArgumentEvaluator : EvaluatorBase<ITextBlockArgument>
	{
		protected override void Evaluate(ITextBlockArgument argument, Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			Ensure.ArgumentNotNull(argument, "argument");
			argumentStack.Push(new BlockEvaluatorResult(argument.TextBlock));
		}
	}
}

/*
 * Pushes whatever the context returns for the argument's question number, passing -1 as the second
 * argument to GetAnswer; nothing else is computed here.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	[EvaluatorDefinition(ArgumentType.QuestionNumber)]
	internal sealed class QuestionNumberArgumentEvaluator : EvaluatorBase<IQuestionNumberArgument>
	{
		protected override void Evaluate(IQuestionNumberArgument argument, Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			Ensure.ArgumentNotNull(argument, "argument");
			Ensure.ArgumentNotNull(context, "context");
			
			var questionNumber = argument.GetQuestionNumber();
			argumentStack.Push(context.GetAnswer(questionNumber, -1));
		}
	}
}

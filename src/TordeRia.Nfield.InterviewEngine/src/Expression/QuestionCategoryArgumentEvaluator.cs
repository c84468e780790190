/*
 * Resolves a question-category argument to that category's text and pushes it onto the evaluation
 * stack. A reference of -1 means the current repetition of the enclosing repeat block, or 1
 * outside one. Values below -1 name a variable whose value supplies the code. The category is
 * found by id when one is set and by code otherwise. Its first child block becomes the result,
 * flattened to a string during data-map generation unless it holds a buffer block. An unresolved
 * category yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	[EvaluatorDefinition(ArgumentType.QuestionCategory)]
	internal sealed class QuestionCategoryArgumentEvaluator : EvaluatorBase<IQuestionCategoryArgument>
	{
		protected override void Evaluate(IQuestionCategoryArgument argument, Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
		{
			Ensure.ArgumentNotNull(argument, "argument");
			Ensure.ArgumentNotNull(context, "context");

			var questionNumber = argument.GetQuestionNumber();
			var categoryReference = argument.CategoryReference;
			var isCurrentRepetition = false;
			if (categoryReference == -1)
			{
				var currentRepeatBlock = context.CurrentRepeat;
				isCurrentRepetition = currentRepeatBlock != null;
				// Outside any repeat block the first category is used.
				categoryReference = isCurrentRepetition ? currentRepeatBlock.CurrentRepetition : 1;
				if (isCurrentRepetition && context.IsGeneratingDataMap)
				{
					context.NotifyRepetition(true);
				}
			}
			else if (categoryReference < -1)
			{
				// The variable index is encoded in the reference, so -2 maps to index 0 and -3 to
				// index 1.
				var variableIndex = Math.Abs(categoryReference) - 2;
				var textValue = context.GetVariableValue(variableIndex, 0);
				// A value that depends on interview answers cannot be known yet. In that case a
				// "<name>" placeholder result is pushed and evaluation stops here.
				if (textValue.IsInterviewDependent())
				{
					var variableName = "<" + context.GetVariableDefinition(variableIndex).Name + ">";
					argumentStack.Push(StringExpressionEvaluatorResult.CreateInterviewDependentEvaluatorResult(variableName));
					return;
				}
				categoryReference = (int)new StringExpressionEvaluatorResult(textValue.ToString()).ToDouble();
			}

			var category = argument.CategoryReferenceId == null
				? context.FindCategory(questionNumber, CategorySearchCriteria.ByCode(categoryReference))
				: context.FindCategory(questionNumber, CategorySearchCriteria.ById(argument.CategoryReferenceId.ToString()));

			if (category != null)
			{
				var firstChild = category.FirstChild;
				if (firstChild != null)
				{
					var result = new BlockEvaluatorResult(firstChild.Element);
					if (context.IsGeneratingDataMap)
					{
						if (!HasBufferBlock(result))
						{
							var returnValue = result.ToString();
							// Runs of whitespace collapse to single spaces, except in the
							// current-repetition case, where the text keeps its layout.
							if (!isCurrentRepetition)
							{
								returnValue = Regex.Replace(returnValue, @"\s+", " ");
							}
							argumentStack.Push(new StringExpressionEvaluatorResult(returnValue.TrimEnd()));
							return;
						}

						// A block containing a buffer block stays a block, and only its trailing
						// whitespace elements are stripped.
						RemoveTrailingWhiteSpace(result);
					}
					argumentStack.Push(result);
					return;
				}
			}
			
			argumentStack.Push(new StringExpressionEvaluatorResult(string.Empty));

			bool HasBufferBlock(IBlockEvaluatorResult result)
			{
				return ((IDocumentElement<IBlock>)result.Block).FindElement<IBufferBlock>(o => true) != null;
			}

			void RemoveTrailingWhiteSpace(IBlockEvaluatorResult result)
			{
				while (result.Block.LastChild.Element.IsWhiteSpace)
				{
					result.Block.RemoveChild(result.Block.LastChild);
				}
			}
		}
	}
}

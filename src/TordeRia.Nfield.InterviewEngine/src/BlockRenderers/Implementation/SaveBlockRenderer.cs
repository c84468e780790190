/*
 * Copies the answer recorded for a question into a questionnaire variable when a save block runs.
 * RenderAsync works out which runtime id the answer was stored under, collects the answer strings
 * for that id, and hands them to the variable values helper. It also passes a callback that turns
 * each string into a number or into text, depending on the variable's type. Nothing is written
 * when the answer history has no current entry or no answers are found, and every path completes
 * with false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Save)]
    internal class SaveBlockRenderer : BlockRendererBase<ISaveBlock>
    {
        private readonly ICurrentAnswerHelper _currentAnswerHelper;
        private readonly IAnswerHelper _answerHelper;

        public SaveBlockRenderer(ICurrentAnswerHelper currentAnswerHelper, IAnswerHelper answerHelper)
        {
            Ensure.ArgumentNotNull(currentAnswerHelper, "currentAnswerHelper");
            Ensure.ArgumentNotNull(answerHelper, "answerHelper");

            _currentAnswerHelper = currentAnswerHelper;
            _answerHelper = answerHelper;
        }

        protected override Task<bool> RenderAsync(ISaveBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Without a current answer history entry there is nothing to save, so the variable is
            // left untouched.
            if (QuestionWasSkipped(context))
            {
                return Task.FromResult(false);
            }

            // Source is a response block only in some cases; when it is, a single answer is read
            // and its code prefix stripped, instead of every value under the id being collected.
            var responseBlock = block.Source as IResponseBlock;
            var answerId = GetAnswerId(block, context, responseBlock);

            var answers = GetAnswers(block, context, responseBlock, answerId);

            // An empty list returns before the variable definition is looked up, so the variable
            // keeps its earlier value.
            if (answers.Count == 0)
            {
                return Task.FromResult(false);
            }

            // get the variable definition
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var variable = evaluatorContext.GetVariableDefinition(block.VariableReference.Index);

            // set it
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            // The variable type is checked inside the callback: Text variables get the answer
            // helper's text value, and every other type has the answer parsed as a double.
            variableValuesHelper.SetVariableValues(block.VariableReference, answers,
                                                   (answer, isArrayReference) => GetValueForAnswer(block.Question, context, variable.VariableType == VariableType.Text, answer, isArrayReference));

            return Task.FromResult(false);
        }

        private static bool QuestionWasSkipped(IExecutionContext context)
        {
            var answerHistory = context.GetExtension<IAnswerHistory>();
            return answerHistory.Current == null;
        }

        protected virtual object GetValueForAnswer(IQuestionBlock block, IExecutionContext context, bool asText, string answer, bool isArrayReference)
        {
            return !asText ? new StringExpressionEvaluatorResult(answer).ToDouble() : _answerHelper.GetValueForAnswerAsText(block, context, answer, isArrayReference);
        }

        private static string GetAnswerId(ISaveBlock block, IExecutionContext context, IResponseBlock responseBlock)
        {
            // The id owner depends on whether the answer is multiple: for multiple answers the
            // save block's own runtime id is used, otherwise the form item's, falling back to the
            // question's. A NotMultiple response block forces the single-answer case even when the
            // question allows several.
            var multiple = block.Question.Options.HasFlag(QuestionnaireItemOptions.MultipleAnswer);
            if (responseBlock != null && responseBlock.Options.HasFlag(QuestionnaireItemOptions.NotMultiple))
            {
                multiple = false;
            }
            var idOwner = (block.FormItem ?? (IBlock)block.Question);
            idOwner = multiple ? block : idOwner;
            var executingBlocks = context.GetExtension<IExecutingBlockContainer>();
            return executingBlocks.GetRuntimeId(idOwner);
        }

        private List<string> GetAnswers(ISaveBlock block, IExecutionContext context, IResponseBlock responseBlock, string answerId)
        {
            var questionType = block.FormItem != null ? block.FormItem.QuestionType : block.Question.QuestionType;

            if (responseBlock != null)
            {
                var answer = _currentAnswerHelper.FindAnswerValue(answerId, context.Answers());

                if (!string.IsNullOrEmpty(answer))
                {
                    // Keeps everything after the first hyphen, so "Q2-3" becomes "3" and "Q2-3-b"
                    // becomes "3-b". A value with no hyphen fails to match and turns into an empty
                    // string, which gives an empty list below.
                    answer = System.Text.RegularExpressions.Regex.Match(answer, "^[^-]*-(.*)$").Groups[1].Value;
                }

                return !string.IsNullOrEmpty(answer) ? new List<string>(1) { answer } : new List<string>();
            }

            // Without a response block, every stored value whose id starts with answerId is
            // collected; the question type comes from the form item when there is one, else from
            // the question.
            return _currentAnswerHelper.FindAnswerValuesStartingWithId(answerId, context.Answers(), questionType).ToList();
        }
    }
}

/*
 * Copies a source argument into a target question's data, then mirrors the result into a linked
 * quota variable if there is one. RenderAsync gets or creates the target question data and picks a
 * path by its data type. Code targets take the codes path and all other targets take the text
 * path. Both paths call InitializeQuestionData first and then pass each code, or the single text,
 * to virtual hooks that are empty here, so derived renderers decide how the data changes. The
 * current position's change history goes with the data to every hook. SetQuotaVariable runs last,
 * so it reads the codes as the hooks left them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    internal abstract class CopyBlockRendererBase : BlockRendererBase<ICopyBlockBase>
    {
        protected readonly IArgumentHelper _argumentHelper;
        protected readonly IAnswerHelper _answerHelper;

        protected CopyBlockRendererBase(IArgumentHelper argumentHelper, IAnswerHelper answerHelper)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            Ensure.ArgumentNotNull(answerHelper, "answerHelper");

            _argumentHelper = argumentHelper;
            _answerHelper = answerHelper;
        }

        protected override Task<bool> RenderAsync(ICopyBlockBase block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            IQuestionData targetQuestionData = _argumentHelper.GetOrCreateQuestionData(block, context, block.Target);

            // The change history is taken from the position's current entry and handed to every
            // hook below.
            IPosition currentPosition = context.GetExtension<IPosition>();
            IChangeHistory changeHistory = currentPosition.Current.ChangeHistory;

            // Only a Codes target maps source ids to response codes; every other data type
            // receives the source as text.
            if (targetQuestionData.DataType == QuestionDataType.Codes)
            {
                RenderCodes(block, context, targetQuestionData, changeHistory);
            }
            else
            {
                IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
                RenderText(block, evaluatorContext, targetQuestionData, changeHistory);
            }

            // Runs after either branch, so the quota variable reflects the codes the hooks have
            // just written.
            SetQuotaVariable(block, context, targetQuestionData);

            // Completes synchronously with false; the cancellation token is not consulted.
            return Task.FromResult(false);
        }


        protected void RenderCodes(ICopyBlockBase block, IExecutionContext context, IQuestionData questionData, IChangeHistory changeHistory)
        {
            // initializing current quesion for rendering
            IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
            int questionNumber = block.Target.GetQuestionNumber();

            // The lookup passed below maps an argument id to the ResponseCode of the category
            // whose Id matches ignoring case. For example, "yes" finds category "YES" with code 1
            // and yields 1, while an id with no match yields 0.
            var possibleResponses = evaluatorContext.AllCategories(questionNumber, useLanguage: false);

            // Get codes to render
            System.Collections.Generic.IEnumerable<int> codesToRender = _argumentHelper.GetArgumentCodes(block, context, block.Source, (id) => possibleResponses.FirstOrDefault(c => id.Equals(c.Id, StringComparison.InvariantCultureIgnoreCase))?.ResponseCode ?? 0);

            // Render codes
            InitializeQuestionData(questionData, changeHistory);
            // Codes reach RenderSingleCode one at a time, in the order GetArgumentCodes yields
            // them.
            foreach (int code in codesToRender)
            {
                RenderSingleCode(questionData, changeHistory, code);
            }
        }

        private void RenderText(ICopyBlockBase block, IEvaluatorContext evaluatorContext, IQuestionData questionData, IChangeHistory changeHistory)
        {
            string textToRender = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Source);
            // Mirrors the codes path: initialization always precedes the write of the text.
            InitializeQuestionData(questionData, changeHistory);
            RenderText(questionData, changeHistory, textToRender);
        }

        /// <summary>
        /// Empty hook, called once before any code or text is written; derived renderers override
        /// it to prepare the target.
        /// </summary>
        internal virtual void InitializeQuestionData(IQuestionData questionData, IChangeHistory changeHistory)
        {

        }

        /// <summary>
        /// Empty hook, called once per source code; derived renderers decide how a code is applied.
        /// </summary>
        internal virtual void RenderSingleCode(IQuestionData questionData, IChangeHistory changeHistory, int code)
        {
        }

        /// <summary>
        /// Empty hook, called once with the evaluated source text.
        /// </summary>
        internal virtual void RenderText(IQuestionData questionData, IChangeHistory changeHistory, string text)
        {
        }

        protected void SetQuotaVariable(ICopyBlockBase block, IExecutionContext context, IQuestionData targetQuestionData)
        {
            int questionNumber = block.Target.GetQuestionNumber();
            // A question number of -1 ends the method, so no quota lookup or variable write
            // happens.
            if (questionNumber == -1)
            {
                return;
            }

            IVariableValuesHelper variableValuesHelper = context.GetExtension<IVariableValuesHelper>();

            // The quota lookup is made on the nearest INewBlock ancestor of this block.
            var quotaReference = block.FindTypedParent<INewBlock>().FindQuotaVariable(questionNumber);
            var (_, quotaVariable) = quotaReference;

            // Continues when either the quota question or the quota variable was found.
            if (quotaReference.Question != null || quotaVariable != null)
            {
                // Codes are turned into their decimal strings, e.g. 3 becomes "3".
                var targetValues = targetQuestionData.Codes.Select(c => c.ToString());

                // The conversion of answers to text runs inside a LanguageScope built from the
                // context and disposed once the values are set.
                using (new LanguageScope(context))
                {
                    // Each answer is rendered as text of the quota question and trimmed; the
                    // isArrayReference flag is ignored.
                    variableValuesHelper.SetVariableValues(quotaReference.VariableReference, targetValues, (answer, isArrayReference) => _answerHelper.GetValueForAnswerAsText(quotaReference.Question, context, answer, false).ToTrimmedString());
                }
            }
        }
    }
}

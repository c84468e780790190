/*
 * Renders remove-categories blocks by fetching or creating the question data for the block's
 * target, removing the block's codes from it with the current position's change history, and then
 * setting the quota variable. It overrides RenderSingleCode so that the per-code step removes a
 * code.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.RemoveCategories)]
    internal sealed class RemoveCategoriesBlockRenderer : CopyBlockRendererBase
    {
        public RemoveCategoriesBlockRenderer(IArgumentHelper argumentHelper, IAnswerHelper answerHelper)
            : base(argumentHelper, answerHelper)
        {
        }

        protected override Task<bool> RenderAsync(ICopyBlockBase block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Question data for the target is created when absent, so the removal step always has
            // data to act on.
            var questionData = _argumentHelper.GetOrCreateQuestionData(block, context, block.Target);

            var position = context.GetExtension<IPosition>();
            // This one change history object is passed to each removal.
            var changeHistory = position.Current.ChangeHistory;

            RenderCodes(block, context, questionData, changeHistory);

            // The quota variable is set only after the codes are removed, so it is computed from
            // the reduced set of codes.
            SetQuotaVariable(block, context, questionData);
            // The work is synchronous, so a completed task holding false is returned.
            return Task.FromResult(false);
        }

        internal override void RenderSingleCode(IQuestionData questionData, IChangeHistory changeHistory, int code)
        {
            questionData.RemoveCode(code, changeHistory);
        }
    }
}

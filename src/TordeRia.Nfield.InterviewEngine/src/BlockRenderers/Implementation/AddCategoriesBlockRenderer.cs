/*
 * Renders an AddCategories block by adding codes to the question data of the block's target.
 * RenderAsync gets or creates that question data and takes the change history of the current
 * position. It passes both to the base class's RenderCodes, then sets the quota variable.
 * RenderSingleCode is the override that adds a single code.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.AddCategories)]
    internal sealed class AddCategoriesBlockRenderer : CopyBlockRendererBase
    {
        public AddCategoriesBlockRenderer(IArgumentHelper argumentHelper, IAnswerHelper answerHelper) : base(argumentHelper, answerHelper) {}

        protected override Task<bool> RenderAsync(ICopyBlockBase block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Get and Set
            IQuestionData questionData = _argumentHelper.GetOrCreateQuestionData(block, context, block.Target);
            IPosition position = context.GetExtension<IPosition>();
            IChangeHistory changeHistory = position.Current.ChangeHistory;

            RenderCodes(block, context, questionData, changeHistory);
            // Runs after RenderCodes, with the same question data object the codes were rendered
            // into.
            SetQuotaVariable(block, context, questionData);

            return Task.FromResult(false);
        }

        internal override void RenderSingleCode(IQuestionData questionData, IChangeHistory changeHistory, int code)
        {
            // The current position's change history goes along with each added code.
            questionData.AddCode(code, changeHistory);
        }
    }
}

/*
 * Stores how many answers a source question holds into a target argument. RenderAsync reads the
 * source question data through the argument helper and counts its entries. It then writes that
 * number to the target, which is written even when the source has no data.
 */
using System.Threading;
using System.Threading.Tasks;

using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Count)]
    internal class CountBlockRenderer : BlockRendererBase<ICountBlock>
    {
        private IArgumentHelper _argumentHelper;

        public CountBlockRenderer(IArgumentHelper argumentHelper)
        {
            this._argumentHelper = argumentHelper;
        }

        protected IArgumentHelper ArgumentHelper
        {
            get
            {
                return _argumentHelper;
            }
        }

        protected override Task<bool> RenderAsync(ICountBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            int count = GetCodesCount(block, context, block.Source);
            _argumentHelper.SetArgumentValue(block, context, block.Target, count);

            return Task.FromResult(false);
        }

        private int GetCodesCount(IBlock block, IExecutionContext context, IArgument questionNumber)
        {
            IQuestionData answer = _argumentHelper.GetQuestionData(block, context, questionNumber);

            // Missing question data counts as 0 instead of failing, so an unanswered source writes
            // 0 into the target.
            return (answer != null) ? answer.Count : 0;
        }
    }
}

using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Renders a GetLfqList block
    /// </summary>
    [DataMapRendererDefinition(BlockType.GetLfqList)]
    internal sealed class GetLfqListDataMapBlockRenderer : BlockRendererBase<IGetLfqListBlock>
    {
        private readonly IArgumentHelper argumentHelper;

        public GetLfqListDataMapBlockRenderer(IArgumentHelper argumentHelper)
        {
            this.argumentHelper = argumentHelper;
        }

        /// <summary>
        /// Renders the specified GetLfqList block.
        /// </summary>
        /// <param name="block">The GetLfqList block.</param>
        /// <param name="context">The context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// True if rendering should continue, otherwise false.
        /// </returns>
        protected override Task<bool> RenderAsync(IGetLfqListBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // Lists come from outside the survey, so the count and the values are marked
            // answer-dependent instead of using the empty stub list.
            this.argumentHelper.SetVariableValue(context, block.ResultCount, Variable.InterviewDependentValue);
            this.argumentHelper.SetVariableValue(context, block.Result, Variable.InterviewDependentValues);
            return Task.FromResult(false);
        }
    }
}

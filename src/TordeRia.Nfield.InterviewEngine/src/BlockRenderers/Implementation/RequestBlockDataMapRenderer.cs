using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Renders a Request block
    /// </summary>
    [DataMapRendererDefinition(BlockType.Request)]
    internal sealed class RequestBlockDataMapRenderer : BlockRendererBase<IRequestBlock>
    {
        private readonly IArgumentHelper argumentHelper;

        public RequestBlockDataMapRenderer(IArgumentHelper argumentHelper)
        {
            this.argumentHelper = argumentHelper;
        }

        /// <summary>
        /// Renders the specified request block.
        /// </summary>
        /// <param name="block">The request block.</param>
        /// <param name="context">The context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Always returns false.
        /// </returns>
        protected override Task<bool> RenderAsync(IRequestBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // Responses come from outside the survey, so the result and response are marked
            // answer-dependent instead of the stub's error result being used.
            this.argumentHelper.SetVariableValue(context, block.Result, Variable.InterviewDependentValue);
            this.argumentHelper.SetVariableValue(context, block.Response, Variable.InterviewDependentValues);
            return Task.FromResult(false);
        }
    }
}

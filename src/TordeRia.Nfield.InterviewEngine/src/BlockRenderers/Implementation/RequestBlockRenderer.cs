/*
 * Runs a named request through the request provider taken from the execution context. The outcome
 * is written into the block's Result argument and Response variable. The request name is evaluated
 * to text first, and the call is awaited with the caller's cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Request)]
    internal sealed class RequestBlockRenderer : BlockRendererBase<IRequestBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public RequestBlockRenderer(IArgumentHelper argumentHelper)
        {
            _argumentHelper = argumentHelper;
        }

        protected override async Task<bool> RenderAsync(IRequestBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var requestProvider = context.GetExtension<IRequestProvider>();

            var name = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.RequestName);
            var data = await requestProvider.ExecuteRequestAsync(name, cancellationToken);
            // A positive ErrorCode counts as failure, so Result gets its negation (error 404 gives
            // -404) and Response is set to a single empty string. Zero or a negative code takes
            // the success path.
            if (data.ErrorCode > 0)
            {
                _argumentHelper.SetArgumentValue(block, context, block.Result, -data.ErrorCode);
                _argumentHelper.SetVariableValue(context, block.Response, new object[] { string.Empty });
                return false;
            }

            // On success, Result is set to 1 and Response holds the returned content as its single
            // value.
            _argumentHelper.SetArgumentValue(block, context, block.Result, 1d);
            _argumentHelper.SetVariableValue(context, block.Response, new object[] { data.Content });
            return false;
        }
    }
}

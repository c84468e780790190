/*
 * Handles rendering-directive blocks by evaluating the block's directive argument to text and
 * handing it to the rendering directives registry as a local directive. Both the evaluator context
 * and the registry are read from the execution context as extensions, so each must be registered
 * there before this renderer runs.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.RenderingDirective)]
    internal sealed class RenderingDirectiveBlockRenderer : CompoundBlockRendererBase<IRenderingDirectiveBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public RenderingDirectiveBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            _argumentHelper = argumentHelper;
        }

        protected override Task<bool> RenderAsync(IRenderingDirectiveBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            // The directive text is evaluated at render time against the evaluator context, so it
            // reflects the interview state at that moment.
            var directive = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Directive);

            var registry = context.GetExtension<IRenderingDirectivesRegistry>();
            registry.SetLocalDirective(directive);
            // Completes synchronously with false, since no asynchronous work is done here.
            return Task.FromResult(false);
        }
    }
}

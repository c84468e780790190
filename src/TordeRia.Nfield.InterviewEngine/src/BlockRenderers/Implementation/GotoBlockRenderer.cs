/*
 * Renderer for goto blocks. It reuses the jump logic from JumpBlockRendererBase to pick the target
 * block and returns that block as the next one. It also sets TreatAsNewInstance on the current
 * position.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Goto)]
    internal class GotoBlockRenderer : JumpBlockRendererBase
    {
        public GotoBlockRenderer(IExpressionEvaluator expressionEvaluator, IBlockFinder blockFinder)
            : base(expressionEvaluator, blockFinder)
        {
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IJumpBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");
            var gotoBlock = PerformJump(block, context);
            var position = context.GetExtension<IPosition>();
            // The flag is set on the position after the target is chosen and before the target is
            // returned.
            position.TreatAsNewInstance = true;

            return Task.FromResult(gotoBlock);
        }
    }
}

/*
 * Records a variable block by adding its variable's text to the segment currently being built.
 * When no segment is open, nothing is recorded.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Var)]
    internal sealed class VariableBlockRenderer : BlockRendererBase<IVariableBlock>
    {
        protected override Task<bool> RenderAsync(IVariableBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            // The null-conditional covers a missing screen builder as well as the case where no
            // segment is open; both return without recording anything.
            if (screenBuilder?.CurrentSegmentBuilder == null)
            {
                return Task.FromResult(false);
            }

            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;

            segmentBuilder.AddVariableName(block.Variable.Text);

            return Task.FromResult(false);
        }
    }
}

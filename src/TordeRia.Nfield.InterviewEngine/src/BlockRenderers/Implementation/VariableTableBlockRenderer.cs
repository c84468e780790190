/*
 * Renders a variable table block as a no-op: nothing is added to any builder or to the context,
 * and false is returned without checking the arguments.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.VariableTable)]
    internal sealed class VariableTableBlockRenderer : BlockRendererBase<IVariableTableBlock>
    {
        protected override Task<bool> RenderAsync(IVariableTableBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }
    }
}

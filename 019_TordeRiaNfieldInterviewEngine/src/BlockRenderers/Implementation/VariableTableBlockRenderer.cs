/*
 * Variable table blocks produce no screen output: Render touches neither the block nor the context
 * and returns false.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.VariableTable)]
    internal sealed class VariableTableBlockRenderer : BlockRendererBase<IVariableTableBlock>
    {
        protected override bool Render(IVariableTableBlock block, IExecutionContext context)
        {
            return false;
        }
    }
}

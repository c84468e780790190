/*
 * Handles a return-from-subroutine block in the data map pass. It adds nothing to the map itself,
 * but switches the builder into unreachable scope before the walk moves on to the next sibling.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.ReturnFromSubroutine)]
    internal class ReturnBlockDataMapRenderer : BlockRendererBase<IReturnBlock>
    {
        protected override Task<bool> RenderAsync(IReturnBlock block, IExecutionContext context,
            CancellationToken cancellationToken) => Task.FromResult(false);

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IReturnBlock block, IExecutionContext context,
            bool fromChild,
            CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            // UnreachableScope is added only when InterviewDependentScope is not already set; if
            // it is set, the builder's modes are left unchanged.
            if (!dataMapBuilder.HasMode(DataMapBuilderMode.InterviewDependentScope))
            {
                dataMapBuilder.AddMode(DataMapBuilderMode.UnreachableScope);
            }

            // The walk goes on to the following sibling rather than back to a caller, so the
            // blocks after the return are still visited, under the mode set above.
            return Task.FromResult(block.NextSibling);
        }
    }
}

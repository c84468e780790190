/*
 * Records each Id block's Id on the data-map builder when the block is rendered and returns false,
 * leaving navigation to the base renderer.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Id)]
    internal sealed class IdBlockDataMapRenderer : BlockRendererBase<IIdBlock>
    {
        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        public IdBlockDataMapRenderer()
        {
        }

        protected override Task<bool> RenderAsync(IIdBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            dataMapBuilder.AddId(block.Id);
            return Task.FromResult(false);
        }
    }
}

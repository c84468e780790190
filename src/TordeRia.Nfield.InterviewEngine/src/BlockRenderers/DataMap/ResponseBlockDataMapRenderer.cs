/*
 * Adds a response category to the data map. The category is opened with its codes and options,
 * filled by the block's sub-blocks, then given its properties and completed.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Response)]
    internal sealed class ResponseBlockDataMapRenderer : CompoundBlockRendererBase<IResponseBlock>
    {
        public ResponseBlockDataMapRenderer(IBlockRendererRegistry blockRendererRegistry)
            : base(blockRendererRegistry)
        {
        }

        protected override async Task<bool> RenderAsync(IResponseBlock block, IExecutionContext context,
            CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            dataMapBuilder.AddCategory(block.ResponseCode, block.AnswerCode, block.Options);
            // Sub-blocks are rendered between AddCategory and BuildCategory, so anything they add
            // to the builder is added while this category is open; a null Properties passes null
            // to SetCategoryProperties.
            await HandleSubBlocksAsync(block, context, cancellationToken);
            dataMapBuilder.SetCategoryProperties(block.Properties?.ToString());
            dataMapBuilder.BuildCategory();
            return false;
        }
    }
}

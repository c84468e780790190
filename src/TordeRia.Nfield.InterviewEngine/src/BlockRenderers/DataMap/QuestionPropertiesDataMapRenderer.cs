/*
 * Data-map renderer for properties blocks: after checking that block and context are not null, it
 * stores the block's string form as the question properties on the data map builder and completes
 * synchronously with false.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Properties)]
    sealed internal class QuestionPropertiesDataMapRenderer : BlockRendererBase<IPropertiesBlock>
    {
        protected override Task<bool> RenderAsync(IPropertiesBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            dataMapBuilder.SetQuestionProperties(block.ToString());

            return Task.FromResult(false);
        }
    }
}

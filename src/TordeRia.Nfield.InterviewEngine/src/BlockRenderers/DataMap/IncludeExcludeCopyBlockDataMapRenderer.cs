/*
 * Handles AddCategories, RemoveCategories and Copy blocks in data-map mode with one renderer; the
 * three attributes make the registry map each of those block types to it. Rendering records the
 * question number of the block's target as used on the builder and returns false, leaving
 * navigation to the base.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.AddCategories)]
    [DataMapRendererDefinition(BlockType.RemoveCategories)]
    [DataMapRendererDefinition(BlockType.Copy)]
    internal sealed class IncludeExcludeCopyBlockDataMapRenderer : BlockRendererBase<ICopyBlockBase>
    {
        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        public IncludeExcludeCopyBlockDataMapRenderer()
        {
        }

        protected override Task<bool> RenderAsync(ICopyBlockBase block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            // The number recorded comes from the block's Target, not from the block itself.
            dataMapBuilder.AddUsedQuestion(block.Target.GetQuestionNumber());
            return Task.FromResult(false);
        }
    }
}

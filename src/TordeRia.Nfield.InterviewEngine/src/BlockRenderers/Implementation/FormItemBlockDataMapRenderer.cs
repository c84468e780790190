/*
 * Records a form item of a question in the data map being built. It reads the item's runtime id
 * and current record position from the executing block container, adds an entry for the enclosing
 * question block through the data-map builder, and then hands the item to the input-item renderer
 * registered for its item type.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [DataMapRendererDefinition(BlockType.FormItem)]
    internal sealed class FormItemBlockDataMapRenderer : CompoundBlockRendererBase<IFormItemBlock>
    {
        public FormItemBlockDataMapRenderer(IBlockRendererRegistry blockRendererRegistry)
            : base(blockRendererRegistry)
        {
        }

        protected override async Task<bool> RenderAsync(IFormItemBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var runtimeId = executingBlockContainer.GetRuntimeId(block);
            var currentRecordPosition = executingBlockContainer.GetCurrentRecordPosition(block);

            // An enclosing question block is required. The entry takes its number, variable and
            // line number, and its options are the bitwise union of the item's and the question's,
            // so a flag set on either applies.
            var questionBlock = block.FindTypedParent<IQuestionBlock>();
            dataMapBuilder
                .AddFormItem(
                    runtimeId,
                    questionBlock.QuestionNumber,
                    questionBlock.QuestionVariable,
                    block.QuestionType,
                    currentRecordPosition,
                    block.Options | questionBlock.Options,
                    block.IsWhiteSpace)
                .SetLineNumber(questionBlock.DataMapLineNumber(context))
                .IncrementSequence(questionBlock.QuestionNumber);

            // If no renderer is registered for the item type, the entry stays without input items,
            // and false is returned either way.
            var questionInputItemRenderer = this.BlockRendererRegistry.GetRendererForQuestionType(block.ItemDefinition.ItemType);
            if (questionInputItemRenderer != null)
            {
                await questionInputItemRenderer.RenderCompoundInputItemsAsync(block, block, context, null, cancellationToken);
            }
            return false;
        }
    }
}

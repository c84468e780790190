/*
 * Renders one form item of a question. It finds the underlying base form item and the renderer
 * registered for its item type. It records a data item for it in the interview question data, asks
 * the control handler whether the item is excluded or filtered, and then lets the item-type
 * renderer output the compound input items. Work runs in that order, so the data item is recorded
 * even for an item that control then excludes. RenderAsync returns false on every path.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.FormItem)]
    internal sealed class FormItemBlockRenderer : CompoundBlockRendererBase<IFormItemBlock>
    {
        private readonly IControlHandler _controlHandler;
        private readonly IBlockFinder _blockFinder;

        public FormItemBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IControlHandler controlHandler, IBlockFinder blockFinder)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(controlHandler, "controlHandler");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");

            _controlHandler = controlHandler;
            _blockFinder = blockFinder;
        }

        protected override async Task<bool> RenderAsync(IFormItemBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var question = block.FindTypedParent<IQuestionBlock>();
            var itemBlock = _blockFinder.FindBaseFormItemBlock(block);

            // With no base form item, or no renderer for its item type, nothing is recorded or
            // rendered.
            if (itemBlock == null)
            {
                return false;
            }

            var inputItemRenderer = BlockRendererRegistry.GetRendererForQuestionType(itemBlock.ItemDefinition.ItemType);

            if (inputItemRenderer == null)
            {
                return false;
            }

            // Inside a language block, the question is looked up again by its number through the
            // block finder instead of using the direct parent.
            if (block.FindTypedParent<ILanguageBlock>() != null)
            {
                question = _blockFinder.FindQuestion(block, question.QuestionNumber);
            }

            var position = context.GetExtension<IPosition>();
            var runner = context.GetExtension<IExecutingBlockContainer>();

            var interviewData = context.GetExtension<IInterviewQuestionData>();
            // The data item carries the runtime id, the current record position, the item type,
            // and whether the options include MultipleAnswer. It is stored with the current
            // position's change history.
            interviewData.Add(inputItemRenderer.CreateDataItem(runner.GetRuntimeId(itemBlock), runner.GetCurrentRecordPosition(itemBlock), itemBlock.ItemDefinition.ItemType, itemBlock.ItemDefinition.Options.HasFlag(QuestionnaireItemOptions.MultipleAnswer)), position.Current.ChangeHistory);
                   
            // The cast gives null when the question is not a control-block holder, and null is
            // then passed to the control handler.
            var controlBlockHolder = question as IControlBlockHolder;
            ControlItemType controlItemType = _controlHandler.ExcludeThisItem(context, controlBlockHolder, null, itemBlock.ItemDefinition.CategoryNumber);

            if (controlItemType == ControlItemType.Exclude)
            {
                return false;
            }

            string filter = null;
            // A filter is computed only for Include. Any other non-Exclude result leaves the
            // filter null, so the items render unfiltered.
            if (controlItemType == ControlItemType.Include)
            {
                var evaluatorContext = context.GetExtension<IEvaluatorContext>();
                filter = _controlHandler.GetFilter(controlBlockHolder, itemBlock.ItemDefinition.CategoryNumber, evaluatorContext);
            }

            await inputItemRenderer.RenderCompoundInputItemsAsync(block, itemBlock, context, filter, cancellationToken);
            return false;
        }
    }
}

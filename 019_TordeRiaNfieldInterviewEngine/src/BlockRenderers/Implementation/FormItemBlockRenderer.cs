/*
 * Renders one form item of a question. It picks an input renderer by the item's question type;
 * inside a language block it first remaps the item to the matching item of the question found by
 * number. It then registers a data item for the item, asks the control handler whether its
 * category is excluded, and renders the inputs only when it is not. The private finders search the
 * block tree depth-first, by category number first and by position in the form second.
 */
using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;


namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.FormItemBlockType)]
    internal sealed class FormItemBlockRenderer : CompoundBlockRendererBase<IFormItemBlock>
    {
        /// <summary>
        /// Tested as a single bit of the item options. For example, options 18 (16 + 2) give 18
        /// &amp; 16 = 16, so appending is allowed; options 2 give 0, so it is not.
        /// </summary>
        private const long AllowAppendItemsOption = 16;

        private readonly IQuestionTypeInputItemRendererRegistry _inputItemRendererRegistry;
        private readonly IControlHandler _controlHandler;
        private readonly IBlockFinder _blockFinder;

        public FormItemBlockRenderer(
            IBlockRendererRegistry blockRendererRegistry,
            IQuestionTypeInputItemRendererRegistry inputItemRendererRegistry,
            IControlHandler controlHandler,
            IBlockFinder blockFinder)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(inputItemRendererRegistry, "inputItemRendererRegistry");
            Ensure.ArgumentNotNull(controlHandler, "controlHandler");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");

            _inputItemRendererRegistry = inputItemRendererRegistry;
            _controlHandler = controlHandler;
            _blockFinder = blockFinder;
        }

        protected override bool Render(IFormItemBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            IFormItemBlock itemBlock = block;

            // The owning question supplies the control block and, inside a language block, the
            // question number used for the lookup.
            var itemOwner = block.FindTypedParent<IQuestionBlock>();
            IQuestionTypeInputItemRenderer renderer;
            QuickCodeQuestionType itemType = itemBlock.ItemDefinition.ItemType;

            renderer = this._inputItemRendererRegistry.GetRendererForQuestionType(itemType);

            // When no renderer is registered for the item type, nothing is rendered and no data
            // item is added.
            if (renderer == null)
            {
                return false;
            }

            // Inside a language block, both the owner and the item are replaced by those of the
            // question the block finder returns for the same question number. If that question has
            // no matching item, the method stops before any data is recorded.
            if (block.FindTypedParent<ILanguageBlock>() != null)
            {
                itemOwner = this._blockFinder.FindQuestion(block, itemOwner.QuestionNumber);
                itemBlock = this.FindSameItem(itemOwner, block);

                if (itemBlock == null)
                {
                    return false;
                }
            }

            var position = context.GetExtension<IPosition>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var data = context.GetExtension<IInterviewQuestionData>();

            // The data item is added before the exclusion check below, so an excluded item still
            // has data registered for it. The id and record position come from the resolved item,
            // not from the block being rendered.
            data.Add(
                renderer.CreateDataItem(
                    executingBlockContainer.GetRuntimeId(itemBlock),
                    executingBlockContainer.GetCurrentRecordPosition(itemBlock),
                    itemBlock.ItemDefinition.ItemType,
                    ((long)itemBlock.ItemDefinition.Options & AllowAppendItemsOption) != 0),
                position.Current.ChangeHistory);

            var evaluator = context.GetExtension<IEvaluatorContext>();


            // The category number is turned into text with the invariant culture, so the value
            // handed to the control handler does not depend on the server culture.
            if (this._controlHandler.ExcludeThisItem(itemOwner as IControlBlockHolder, itemBlock.ItemDefinition.CategoryNumber.ToString(CultureInfo.InvariantCulture), evaluator))
            {
                return false;
            }

            // Both blocks are passed on: the one being rendered and the resolved item, which
            // differ only inside a language block.
            renderer.RenderCompoundInputItems(block, itemBlock, context);
            return false;
        }

        /// <summary>
        /// Walks the children depth-first in pre-order and returns the first form item whose
        /// selected integer equals the search value, or null. It descends into every non-null
        /// child, including form items that did not match.
        /// </summary>
        private IFormItemBlock FindByIntegerId(IBlock root, int search, Func<IFormItemBlock, int> getInteger)
        {
            IFormItemBlock found = null;
            for (var child = root.FirstChild; child != null; child = child.NextSibling)
            {
                IBlock myBlock = child.Element;
                if (myBlock != null)
                {
                    if (myBlock.BlockType == BlockType.FormItemBlockType)
                    {
                        var myItem = myBlock as IFormItemBlock;
                        if (search == getInteger(myItem))
                        {
                            found = myItem;
                            break;
                        }
                    }
                    found = this.FindByIntegerId(myBlock, search, getInteger);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        private IFormItemBlock FindBySequence(IBlock root, int search)
        {
            // A category number of -1 is never searched for; null is returned so the caller falls
            // back to the index search.
            if (search == -1)
                return null;
            return this.FindByIntegerId(root, search, block => block.ItemDefinition.CategoryNumber);
        }

        private IFormItemBlock FindByIndex(IBlock root, int search)
        {
            return this.FindByIntegerId(root, search, block => block.IndexInForm);
        }

        /// <summary>
        /// Tries the category number first and the index within the form second. For example, an
        /// item with category 3 maps to the first item under root with category 3; an item with
        /// category -1, or one whose category is absent, maps to the first item with the same
        /// index.
        /// </summary>
        internal IFormItemBlock FindSameItem(IBlock root, IFormItemBlock search)
        {
            IFormItemBlock result = this.FindBySequence(root, search.ItemDefinition.CategoryNumber);

            if (result == null)
            {
                result = this.FindByIndex(root, search.IndexInForm);
            }

            return result;
        }
    }
}

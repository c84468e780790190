/*
 * Records a use-buttons block in the data map. The referenced category list is resolved first. The
 * parent question is then rendered through its own renderer. After that come the button field's
 * position and length, and one button entry per category. Category list references inside the list
 * are expanded recursively in place.
 */
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;
using TordeRia.Nfield.StructuredDocuments;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.UseButtons)]
    internal sealed class UseButtonsDataMapRenderer : BlockRendererBase<IUseButtonsBlock>
    {
        private IArgumentHelper _argumentHelper;
        private IBlockFinder _blockFinder;
        private IBlockRendererRegistry _rendererRegistry;

        public UseButtonsDataMapRenderer(IArgumentHelper argumentHelper, IBlockFinder blockFinder, IBlockRendererRegistry blockRendererRegistry)
        {
            _argumentHelper = argumentHelper;
            _blockFinder = blockFinder;
            _rendererRegistry = blockRendererRegistry;
        }

        protected override async Task<bool> RenderAsync(IUseButtonsBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var executingBlocks = context.GetExtension<IExecutingBlockContainer>();

            // The list reference is evaluated as text and then resolved to a category list
            // relative to this block.
            var listReference = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.ListReferenceArgument);
            var defaultListBlock = _blockFinder.FindCategoryList(block, listReference);
            var child = defaultListBlock.FirstChild;

            // The block's parent must be a question; the cast fails otherwise.
            var questionBlock = (IQuestionBlock)block.Parent;
            var useButtonField = executingBlocks.GetCurrentRecordPosition(block);
            var demandedPosition = useButtonField.Position;
            // Without the UseButtonsUsed option the position is reported as -1, while the field
            // length is still passed.
            if (!questionBlock.Options.HasFlag(QuestionnaireItemOptions.UseButtonsUsed))
            {
                demandedPosition = -1;
            }
            // The question is rendered before the use-buttons entry and the codes are added, so
            // its output is produced first.
            var renderer = _rendererRegistry.GetRendererForBlockType(questionBlock.Element.BlockType);
            await renderer.RenderAsync(questionBlock, context, cancellationToken);



            dataMapBuilder.AddUseButtons(demandedPosition, useButtonField.Length);

            // listReference and defaultListBlock are passed by reference and are overwritten each
            // time a nested list reference is resolved.
            RenderButtons(child.Element, ref dataMapBuilder, ref evaluatorContext, ref listReference, ref defaultListBlock);

            return false;
        }

        private void RenderButtons(IBlock block, ref IDataMapBuilder dataMapBuilder,
            ref IEvaluatorContext evaluatorContext, ref string listReference, ref IListBlock defaultListBlock)
        {
            // Siblings are visited in document order. Response blocks become buttons, list
            // references recurse into the referenced list, and other blocks are skipped. List [1,
            // ref to list with 5 and 6, 2] gives buttons 1, 5, 6, 2.
            while (block?.Element != null)
            {
                if (block.Element is IResponseBlock category)
                {
                    RenderOneButton(dataMapBuilder, evaluatorContext, category);
                }
                else if (block.Element is ICategoryListReferenceBlock listReferenceBlock)
                {
                    listReference = _argumentHelper.GetTextArgumentValue(evaluatorContext, listReferenceBlock.ListReferenceArgument);
                    defaultListBlock = _blockFinder.FindCategoryList(block, listReference);
                    // The nested list is resolved relative to the reference block, not the
                    // use-buttons block.
                    var child = (IDocumentElement<IBlock>)defaultListBlock.FirstChildElement;
                    RenderButtons(child.Element, ref dataMapBuilder, ref evaluatorContext, ref listReference, ref defaultListBlock);
                }
                block = block.NextSiblingElement;
            }
        }

        /// <summary>
        /// Leaves the category set as the evaluator's current response block. The first
        /// display-text child must be a SimpleTextBlock. Its text has trailing whitespace removed,
        /// and the options are passed as a ulong.
        /// </summary>
        internal static void RenderOneButton(IDataMapBuilder dataMapBuilder, IEvaluatorContext evaluatorContext, IResponseBlock category)
        {
            evaluatorContext.CurrentResponseBlock = category;
            var categoryText = ((SimpleTextBlock)category.DisplayText.FirstChild).Text.TrimEnd();
            var code = category.ResponseCode;
            dataMapBuilder.AddUseButtonsCode(code, categoryText, (ulong)category.Options, category.Properties?.ToString());
        }
    }
}

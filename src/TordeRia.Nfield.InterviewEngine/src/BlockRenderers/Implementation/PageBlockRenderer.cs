/*
 * Renders a page block as one screen segment. It clears the current answer-history entry, records
 * the block and screen id as the current position, and opens a segment builder keyed by the
 * block's runtime id, with the buttons that apply and a text-only group. If a translated page
 * exists for the current language, it renders that page's sub-blocks instead. Afterwards it
 * increments the screen count, closes the current segment and returns true.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Page)]
    internal sealed class PageBlockRenderer : CompoundBlockRendererBase<ICompoundBlock>
    {
        public PageBlockRenderer(IBlockRendererRegistry blockRendererRegistry) : base(blockRendererRegistry)
        {
        }

        protected override async Task<bool> RenderAsync(ICompoundBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var answerHistory = context.GetExtension<IAnswerHistory>();
            answerHistory.UpdateCurrent(null, null);

            var position = context.GetExtension<IPosition>();

            var screenBuilder = context.GetExtension<IScreenBuilder>();

            // Awaited before the segment is built, so the position already points at this page and
            // screen when buttons are chosen and sub-blocks render.
            await position.SetCurrentAsync(new PositionItem { Block = block, ScreenId = screenBuilder.ScreenId }, cancellationToken);

            var builder = context.GetExtension<IScreenBuilder>();

            var blockContainer = context.GetExtension<IExecutingBlockContainer>();

            // Get the runtime id for the block and get the segment builder
            var runtimeId = blockContainer.GetRuntimeId(block);

            var segmentBuilder = builder.AddSegmentBuilder(runtimeId);
            // IsFirstInBlock is passed in so the context can pick which buttons suit this
            // segment's place in the block.
            segmentBuilder.AddButtons(context.GetAvailableButtons(segmentBuilder.IsFirstInBlock));
            segmentBuilder.AddGroupBuilder(GroupContentType.TextOnly, "text");

            // Use the translated page for the current language, if there is one.
            var pageTranslation = GetPageTranslation((IPageBlock)block, context);

            if (pageTranslation != null)
            {
                // Only the sub-blocks come from the translation; the position and runtime id set
                // above stay tied to the original page block.
                block = pageTranslation;
            }

            await HandleSubBlocksAsync(block, context, cancellationToken);

            // Clearing CurrentSegmentBuilder closes the segment, so a later picture block outside
            // a page finds no segment and adds nothing.
            position.CurrentScreenCount++;
            screenBuilder.CurrentSegmentBuilder = null;

            return true;
        }

        /// <summary>
        /// Returns null when the current language is null or whitespace, or the page has no id.
        /// Otherwise it asks the nearest INewBlock ancestor for the page with the same id in that
        /// language. The page must also be an IDocumentElement&lt;IBlock&gt;, or the cast throws.
        /// </summary>
        private static IPageBlock GetPageTranslation(IPageBlock page, IExecutionContext context)
        {
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();

            var currentLanguage = variableValuesHelper.CurrentLanguage;
            string id;
            if (!string.IsNullOrWhiteSpace(currentLanguage) && page.TryGetId(out id))
            {
                var block = ((IDocumentElement<IBlock>)page).FindTypedParent<INewBlock>();
                return block.FindPageBlock(id, currentLanguage);
            }
            return null;
        }
    }
}

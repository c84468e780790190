/*
 * Renders one question block into the current screen. It collects the answer slot, picks an
 * input-item renderer for the question type, and opens a segment with a text group in the screen
 * builder. It then applies the type's default rendering directive, renders sub-blocks and asks the
 * type renderer for input items. When input items were registered, or the question is Info, it
 * adds buttons and registers the question data; otherwise it undoes the position. The UI render
 * and UI options constraints are rendered last either way, and all state is shared through
 * extensions of the execution context.
 */
using System.Collections.Generic;
using System.Globalization;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using Counters;
    using QuickCode;
    using Builders;
    using InterviewExecution;
    using StructuredDocuments;

    [BlockRendererDefinition(BlockType.Question)]
    internal sealed class QuestionBlockRenderer : CompoundBlockRendererBase<IQuestionBlock>
    {
        private readonly IQuestionTypeInputItemRendererRegistry _inputItemRendererRegistry;
        private readonly IBlockFinder _blockFinder;
        private readonly IPerformanceMeter _performanceMeter;

        public QuestionBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IQuestionTypeInputItemRendererRegistry inputItemRendererRegistry, IBlockFinder blockFinder, IPerformanceMeter performanceMeter)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(inputItemRendererRegistry, "inputItemRendererRegistry");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");
            Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");

            _inputItemRendererRegistry = inputItemRendererRegistry;
            _blockFinder = blockFinder;
            _performanceMeter = performanceMeter;
        }

        /// <summary>
        /// Walks only the direct children of the question through FirstChild and NextSibling,
        /// rendering each ListReference child through its registered renderer; grandchildren are
        /// not visited.
        /// </summary>
        private void HandleListReferenceBlock(IQuestionBlock block, IExecutionContext context)
        {
            for (IDocumentElement<IBlock> child = block.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.Element.BlockType == BlockType.ListReference)
                {
                    RenderBlock(context, child);
                }
            }
        }

        protected override bool Render(IQuestionBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            _performanceMeter.Start(string.Format(CultureInfo.InvariantCulture, "Process quickcode for question: {0}", block.QuestionNumber));

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();

            var answerHistory = context.GetExtension<IAnswerHistory>();
            // The answer is collected before the renderer check, so dummy and whitespace questions
            // still reach the answer history.
            answerHistory.CollectAnswer(executingBlockContainer.GetRuntimeId(block));

            IQuestionTypeInputItemRenderer inputItemRenderer = DetermineRenderer(block);
            // A null renderer returns false before any segment or position is created, so the
            // screen builder is left untouched.
            if (inputItemRenderer == null)
            {
                return false;
            }

            InitializeBuilderAndPosition(block, context);

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var renderingDirectivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>();

            // The default directive is set before the sub-blocks run, so a RenderingDirective
            // sub-block can overwrite the same property with its own value.
            string directiveForQuestionType = renderingDirectivesRegistry.GetDefaultDirectiveForQuestionType(block.QuestionType);
            screenBuilder.CurrentSegmentBuilder.CurrentRenderingDirectivesContainer.Directive = directiveForQuestionType;

            HandleAllSubBlocks(block, context);

            inputItemRenderer.RenderInputItems(block, context);

            // Info questions count as found even without input items, because they only show text
            // (their options get ReadOnly in InitializeBuilderAndPosition).
            bool foundInputItem = block.QuestionType == QuickCodeQuestionType.Info || screenBuilder.CurrentSegmentBuilder.HaveInputItemsBeenRegistered;
            if (foundInputItem)
            {
                RenderQuestion(block, context, inputItemRenderer);
            }
            else
            {
                var position = context.GetExtension<IPosition>();
                // A question that registered no input items is not added to the question data, and
                // the position it set up is undone instead of kept.
                position.Undo();
            }

            // Runs whether or not input items were found.
            RenderUiRenderAndOptions(block, context);

            return foundInputItem;
        }

        /// <summary>
        /// Looks up the two UI constraints by type and renders each one only when present; render
        /// comes before options.
        /// </summary>
        private void RenderUiRenderAndOptions(IInputItemConstraintContainer container, IExecutionContext context)
        {
            // render user interface options holding any UI render
            var uiRenderingControlHolderBlock = container.GetConstraint<IRenderingDirectiveBlock>(InputItemConstraintType.UserInterfaceRender);
            if (uiRenderingControlHolderBlock != null)
            {
                RenderBlock(context, uiRenderingControlHolderBlock);
            }
            var uiOptionsControlHolderBlock = container.GetConstraint<IUserInterfaceOptionsBlock>(InputItemConstraintType.UserInterfaceOptions);
            if (uiOptionsControlHolderBlock != null)
            {
                RenderBlock(context, uiOptionsControlHolderBlock);
            }
        }

        /// <summary>
        /// Dispatches by the element's block type through the shared registry, so list references
        /// and UI constraint blocks all go through one path.
        /// </summary>
        private void RenderBlock(IExecutionContext context, IDocumentElement<IBlock> blockToRender)
        {
            IBlockRenderer renderer = BlockRendererRegistry.GetRendererForBlockType(blockToRender.Element.BlockType);
            renderer.Render(blockToRender.Element, context);
        }

        private void HandleAllSubBlocks(IQuestionBlock block, IExecutionContext context)
        {
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            // Prefers the question variant found for the current language; a missing or whitespace
            // result falls back to the block itself.
            var questionBlock = _blockFinder.FindQuestion(block, block.QuestionNumber, variableValuesHelper.CurrentLanguage, false);
            if (questionBlock == null || questionBlock.IsWhiteSpace)
            {
                questionBlock = block;
            }
            HandleSubBlocks(questionBlock, context);

            // The List check uses the found variant, but list references are taken from the
            // original block's children.
            if (questionBlock.QuestionType == QuickCodeQuestionType.List)
            {
                HandleListReferenceBlock(block, context);
            }
        }

        private static void RenderQuestion(IQuestionBlock block, IExecutionContext context, IQuestionTypeInputItemRenderer renderer)
        {
            var answerHistory = context.GetExtension<IAnswerHistory>();
            // With no current answer in the history, the interview stops resuming at this
            // question.
            if (answerHistory.Current == null)
            {
                var interviewResumer = context.GetExtension<IInterviewResumer>();
                interviewResumer.StopResuming();
            }
            
            IEnumerable<ButtonDefinition> availableButtons = GetAvailableButtons(block, context);
            IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();
            screenBuilder.AddButtons(availableButtons);

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            IField executeIfposition = executingBlockContainer.GetCurrentRecordPosition(block);
            string runtimeId = executingBlockContainer.GetRuntimeId(block);
            // The always-accessible flag is a bit test, so for example Options with
            // AlwaysAccessible and ReadOnly set gives true.
            IQuestionData data = renderer.CreateDataItem(runtimeId, executeIfposition, block.QuestionType, (block.Options & QuestionnaireItemOptions.AlwaysAccessible) != 0);
            var positionHolder = context.GetExtension<IPosition>();
            var interviewQuestionData = context.GetExtension<IInterviewQuestionData>();
            interviewQuestionData.Add(data, positionHolder.Current.ChangeHistory);
            // Counts each registered question on the current screen.
            positionHolder.CurrentScreenCount++;
        }

        private static void InitializeBuilderAndPosition(IInputItem block, IExecutionContext context)
        {
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var positionHolder = context.GetExtension<IPosition>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();

            string runtimeId = executingBlockContainer.GetRuntimeId(block);

            // The segment is keyed by the block's runtime id, and its first group is text-only.
            screenBuilder.AddSegmentBuilder(runtimeId).AddGroupBuilder(GroupContentType.TextOnly, "text question");
            screenBuilder.CurrentQuestionOptions = block.Options;

            if (block.QuestionType == QuickCodeQuestionType.Info)
            {
                // ReadOnly is added to the builder's copy of the options, not to the block's
                // options.
                screenBuilder.CurrentQuestionOptions |= QuestionnaireItemOptions.ReadOnly;
            }
            
            // Replaces the current position with a new item for this block and screen; the Undo in
            // Render acts on this state when no input items appear.
            positionHolder.Current = new PositionItem { Block = block, ScreenId = screenBuilder.ScreenId };
        }

        private IQuestionTypeInputItemRenderer DetermineRenderer(IQuestionBlock block)
        {
            // Dummy is checked before whitespace; both give no renderer.
            if (block.IsDummy)
            {
                return null;
            }

            if (block.IsWhiteSpace)
            {
                return null;
            }

            IQuestionTypeInputItemRenderer renderer = _inputItemRendererRegistry.GetRendererForQuestionType(block.QuestionType);
            return renderer;
        }

        private static IEnumerable<ButtonDefinition> GetAvailableButtons(IQuestionBlock block, IExecutionContext context)
        {
            // Starts from the buttons the context reports and adds Clear to that same collection
            // for non-Info questions when the survey allows it.
            ICollection<ButtonDefinition> buttons = context.GetAvailableButtons();
            if (block.QuestionType != QuickCodeQuestionType.Info)
            {
                if (context.Survey.CanShowButton(ButtonDefinition.Clear))
                {
                    buttons.Add(ButtonDefinition.Clear);
                }
            }
            return buttons;
        }
    }
}

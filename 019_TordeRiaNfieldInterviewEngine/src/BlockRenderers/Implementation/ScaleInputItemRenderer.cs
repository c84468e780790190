/*
 * Builds the screen input for scale questions: a category list with one checkable cell per scale
 * point. RenderInputItems handles a standalone scale question and takes its cell count from a
 * range constraint, defaulting to seven. RenderCompoundInputItems handles a scale item inside a
 * form item. It points the segment builder at this list and its group, so child blocks render
 * their text into the group around the cells, then renders the item's rendering-directive and
 * UI-option constraints. Both paths share GetCategoryGroupBuilder, which attaches the list to the
 * screen, and RenderScaleCells, which adds the cells with their checked state.
 */
using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Registered for scale questions; both entry points throw ArgumentException for any other
    /// question type.
    /// </summary>
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Scale)]
    class ScaleInputItemRenderer : IQuestionTypeInputItemRenderer
    {
        /// <summary>
        /// Cell count used when a scale question has no range constraint.
        /// </summary>
        private const int DefaultNumberOfItems = 7;

        private readonly IParagraphContentBuilderFactory _categoryListBuilderFactory;
        private readonly IBlockRendererRegistry _blockRendererRegistry;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IQuestionDataFactory _questionDataFactory;
        private readonly ICurrentAnswerHelper _currentAnswerHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleInputItemRenderer" /> class.
        /// </summary>
        /// <param name="categoryListBuilderFactory">The category list builder factory.</param>
        /// <param name="blockRendererRegistry">The block renderer registry.</param>
        /// <param name="expressionEvaluator">The expression evaluator.</param>
        /// <param name="questionDataFactory">The question data factory.</param>
        /// <param name="currentAnswerHelper">The current answer helper.</param>
        /// <exception cref="System.ArgumentNullException">blockRendererRegistry</exception>
        public ScaleInputItemRenderer(IParagraphContentBuilderFactory categoryListBuilderFactory, IBlockRendererRegistry blockRendererRegistry,
            IExpressionEvaluator expressionEvaluator, IQuestionDataFactory questionDataFactory, ICurrentAnswerHelper currentAnswerHelper)
        {
            Ensure.ArgumentNotNull(categoryListBuilderFactory, "categoryListBuilderFactory");
            Ensure.ArgumentNotNull(blockRendererRegistry, "blockRendererRegistry");
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            Ensure.ArgumentNotNull(questionDataFactory, "questionDataFactory");
            Ensure.ArgumentNotNull(currentAnswerHelper, "currentAnswerHelper");

            _categoryListBuilderFactory = categoryListBuilderFactory;
            _blockRendererRegistry = blockRendererRegistry;
            _expressionEvaluator = expressionEvaluator;
            _questionDataFactory = questionDataFactory;
            _currentAnswerHelper = currentAnswerHelper;
        }

        /// <summary>
        /// Renders input items
        /// </summary>
        /// <param name="block">The question block.</param>
        /// <param name="context">The context.</param>
        /// <exception cref="System.ArgumentException">Invalid question type;block</exception>
        public void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            if (block.QuestionType != QuickCodeQuestionType.Scale)
            {
                throw new ArgumentException("Invalid question type", "block");
            }
            // Required unless the question carries the Optional flag; this becomes the "required"
            // or "optional" constraint on the list.
            var required = !block.Options.HasFlag(QuestionnaireItemOptions.Optional);

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var screenBuilder = context.GetExtension<IScreenBuilder>();

            var blockId = executingBlockContainer.GetRuntimeId(block);


            // The list builder must exist before the group builder, because
            // GetCategoryGroupBuilder adds the list to the screen and then creates the group that
            // holds the cells.
            var categoryListBuilder = CreateBuilder(screenBuilder, blockId);
            var categoryGroupBuilder = GetCategoryGroupBuilder(categoryListBuilder, required, screenBuilder);

            var rangeBlock = block.GetConstraint<IRangeBlock>(InputItemConstraintType.RangeConstraint);
            var evaluationContext = context.GetExtension<IEvaluatorContext>();

            // A range constraint's value is an expression evaluated at render time, and the int
            // cast below truncates it, so 5.9 gives five cells.
            var numberOfItems = rangeBlock == null ? DefaultNumberOfItems : _expressionEvaluator.EvaluateArgument(rangeBlock.RangeValue, evaluationContext, null).ToDouble();

            RenderScaleCells(blockId, block.Options, context, categoryGroupBuilder, (int) numberOfItems);
        }

        private static ICategoryGroupBuilder GetCategoryGroupBuilder(ICategoryListBuilder categoryListBuilder, bool required, IScreenBuilder screenBuilder)
        {
            var requiredConstaint = required ? "required" : "optional";
            screenBuilder.AddConstraint(categoryListBuilder, ConstraintName.Required, requiredConstaint);

            // Reuses the segment's current group when it already holds input items, so consecutive
            // input items share one group; otherwise a new input-item group is started.
            var groupBuilder = screenBuilder.CurrentSegmentBuilder.CurrentGroupBuilder;
            if (groupBuilder.ContentType != GroupContentType.InputItems)
            {
                groupBuilder = screenBuilder.CurrentSegmentBuilder.AddGroupBuilder(GroupContentType.InputItems, "");
            }

            // The list becomes the content of a new "categories" paragraph in that group.
            groupBuilder.AddParagraphBuilder(null, "categories").AddContentBuilder<CategoryList>(categoryListBuilder);

            screenBuilder.CurrentSegmentBuilder.RegisterInputItem();

            // The returned group is where cells and labels are added, placed after any previous
            // group in the list.
            return categoryListBuilder.AddGroup(Order.AfterPreviousGroup);
        }

        private ICategoryListBuilder CreateBuilder(IScreenBuilder screenBuilder, string blockId)
        {
            return _categoryListBuilderFactory.CreateCategoryListBuilder(screenBuilder, blockId, "scales", Order.AfterPreviousGroup);
        }

        /// <summary>
        /// Renders compound input items
        /// </summary>
        /// <param name="block">The block being rendered.</param>
        /// <param name="baseBlock">The base block.</param>
        /// <param name="context">The context.</param>
        /// <exception cref="System.ArgumentException">Invalid question type;block</exception>
        public void RenderCompoundInputItems(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(baseBlock, "baseBlock");
            Ensure.ArgumentNotNull(context, "context");

            if (baseBlock.ItemDefinition.ItemType != QuickCodeQuestionType.Scale)
            {
                throw new ArgumentException("Invalid question type", "block");
            }

            // For a compound item the input is required only when neither the enclosing question
            // nor the item definition has the Optional flag.
            var question = baseBlock.FindTypedParent<IQuestionBlock>();
            var required = !question.Options.HasFlag(QuestionnaireItemOptions.Optional) && !baseBlock.ItemDefinition.Options.HasFlag(QuestionnaireItemOptions.Optional);

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var screenBuilder = context.GetExtension<IScreenBuilder>();

            var blockId = executingBlockContainer.GetRuntimeId(baseBlock);

            var categoryListBuilder = CreateBuilder(screenBuilder, blockId);

            var renderingDirectivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
            var defaultDirective = renderingDirectivesRegistry.GetDefaultDirectiveForQuestionType(QuickCodeQuestionType.Scale);
            // The list starts with the registry's default directive for scale questions, assigned
            // before it is added to the screen.
            categoryListBuilder.Directive = defaultDirective;

            var categoryGroupBuilder = GetCategoryGroupBuilder(categoryListBuilder, required, screenBuilder);

            categoryGroupBuilder.AddLabel(LabelPosition.Right);

            // While the list is the current rendering-directives container and the group is the
            // current paragraph container, text that child renderers write through
            // CurrentParagraphBuilderContainer lands in this scale's group.
            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;
            segmentBuilder.SetCurrentRenderingDirectivesContainer(categoryListBuilder);

            segmentBuilder.CurrentParagraphBuilderContainer = categoryGroupBuilder;

            // The first child is rendered between the Right label and the cells, and the remaining
            // children after the Left label, so child order decides where each piece of content
            // appears.
            HandleBlock(block.FirstChild.Element, context);

            var itemDefinition = baseBlock.GetConstraint<IScaleItemDefinitionBlock>(InputItemConstraintType.DefinitionConstraint);

            // Here the cell count comes from the item definition's NumberOfItems, not from a range
            // constraint, and whether cells are open follows the item definition's options rather
            // than the question's.
            RenderScaleCells(executingBlockContainer.GetRuntimeId(baseBlock), baseBlock.ItemDefinition.Options, context, categoryGroupBuilder, itemDefinition.NumberOfItems.Value);

            categoryGroupBuilder.AddLabel(LabelPosition.Left);

            // Reassigned before the remaining children so they also write into this group.
            segmentBuilder.CurrentParagraphBuilderContainer = categoryGroupBuilder;

            for (var child = block.FirstChild.NextSibling; child != null; child = child.NextSibling)
            {
                HandleBlock(child.Element, context);
            }

            // Cleared before the directive and UI-option blocks run, so text they render doesn't
            // go into this group; the list stays the rendering-directives container until the last
            // line.
            segmentBuilder.CurrentParagraphBuilderContainer = null;

            RenderUiRenderAndOptions(baseBlock, context);

            screenBuilder.CurrentSegmentBuilder.SetCurrentRenderingDirectivesContainer(null);
        }


        private void RenderUiRenderAndOptions(IInputItemConstraintContainer container, IExecutionContext context)
        {
            // Both constraints are optional; each one present is rendered through the registry,
            // the rendering directive first.
            var renderingDirectiveBlock = container.GetConstraint<IRenderingDirectiveBlock>(InputItemConstraintType.RenderingDirectiveConstraint);
            if (renderingDirectiveBlock != null)
            {
                RenderBlock(context, renderingDirectiveBlock);
            }

            var userInterfaceOptionsBlock = container.GetConstraint<IUserInterfaceOptionsBlock>(InputItemConstraintType.UserInterfaceOptionsConstraint);
            if (userInterfaceOptionsBlock != null)
            {
                RenderBlock(context, userInterfaceOptionsBlock);
            }
        }

        private void RenderBlock(IExecutionContext context, IDocumentElement<IBlock> uiRenderBlock)
        {
            var rendererForUiRenderBlock = _blockRendererRegistry.GetRendererForBlockType(uiRenderBlock.Element.BlockType);
            rendererForUiRenderBlock.Render(uiRenderBlock.Element, context);
        }


        private void HandleBlock(IBlock block, IExecutionContext context)
        {
            // Renders any block through the renderer registered for its block type.
            var renderer = _blockRendererRegistry.GetRendererForBlockType(block.BlockType);
            renderer.Render(block.Element, context);
        }

        private void RenderScaleCells(string blockId, QuestionnaireItemOptions options, IExecutionContext context, ICategoryGroupBuilder categoryGroupBuilder, int numberOfItems)
        {
            for (var i = 0; i < numberOfItems; ++i)
            {
                // Cell ids are 1-based: for block id Q5 and seven items they run from Q5-1 to
                // Q5-7, and a count of zero or less adds no cells.
                var categoryId = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", blockId, i + 1);

                // The VarOpen flag marks every cell of the scale as open.
                var isOpen = !((options & QuestionnaireItemOptions.VarOpen) == 0L);

                var answerHistory = context.GetExtension<IAnswerHistory>();
                // A cell is pre-checked when the current answer history marks its id as chosen.
                var isChecked = _currentAnswerHelper.DetermineIfCategoryIsChecked(categoryId, answerHistory.Current);

                categoryGroupBuilder.AddCategory(isOpen, true, categoryId, isChecked);
            }
        }

        public IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple)
        {
            // Every scale answer is stored as codes data; questionType isn't consulted.
            return _questionDataFactory.CreateQuestionDataCodes(id, multiple, recordPosition);
        }
    }
}

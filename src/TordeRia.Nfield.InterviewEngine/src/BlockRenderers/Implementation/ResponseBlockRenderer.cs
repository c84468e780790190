/*
 * Renders one response, an answer category, of a question onto the screen being built. RenderAsync
 * finds or creates the question's category list through GetCategoryListBuilder, which also
 * attaches the input-item constraints and a rendering directive. It then picks or opens a category
 * group in StartGroupWithHeadingAsync and adds the category with its display text, an optional
 * open-text input and custom properties. The segment builder is shared state: its
 * CurrentParagraphBuilderContainer is switched to the list, then the group, then the category, so
 * nested sub-blocks render into the right place. Its CumulativeItemOptions collects flags across
 * responses. Successive responses of one question join the same list because the lookup reuses a
 * category list that is still the current content of the segment's current paragraph.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Registered for response blocks. RenderAsync returns false on every path, whether the
    /// response is excluded, has no list to join, or is fully rendered.
    /// </summary>
    [BlockRendererDefinition(BlockType.Response)]
    internal sealed class ResponseBlockRenderer : CompoundBlockRendererBase<IResponseBlock>
    {
        /// <summary>
        /// Despite its type name, this factory is used only to create the category list builder in
        /// GetCategoryListBuilder.
        /// </summary>
        private readonly IParagraphContentBuilderFactory _categoryListBuilderFactory;
        private readonly IOpenBuilderFactory _openBuilderFactory;
        /// <summary>
        /// Its ShouldDisplay result decides whether the response is skipped and whether a filter is
        /// attached to its category.
        /// </summary>
        private readonly IResponseBlockControl _responseControl;

        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IControlHandler _controlHandler;
        private readonly ICurrentAnswerHelper _currentAnswerHelper;
        private readonly IBlockFinder _blockFinder;

        public ResponseBlockRenderer(IBlockRendererRegistry blockRendererRegistry,
            IParagraphContentBuilderFactory categoryListBuilderFactory, IOpenBuilderFactory openBuilderFactory,
            IExpressionEvaluator expressionEvaluator, IControlHandler controlHandler, ICurrentAnswerHelper currentAnswerHelper,
            IBlockFinder blockFinder, IResponseBlockControl responseControl)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(categoryListBuilderFactory, "categoryListBuilderFactory");
            Ensure.ArgumentNotNull(openBuilderFactory, "openBuilderFactory");
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            Ensure.ArgumentNotNull(controlHandler, "controlHandler");
            Ensure.ArgumentNotNull(currentAnswerHelper, "currentAnswerHelper");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");
            Ensure.ArgumentNotNull(responseControl, "responseControl");

            _categoryListBuilderFactory = categoryListBuilderFactory;
            _openBuilderFactory = openBuilderFactory;
            _expressionEvaluator = expressionEvaluator;
            _controlHandler = controlHandler;
            _currentAnswerHelper = currentAnswerHelper;
            _blockFinder = blockFinder;
            _responseControl = responseControl;
        }

        protected override async Task<bool> RenderAsync(IResponseBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var questionBlock = _blockFinder.FindParentQuestionBlock(block, context);
            // Options, flags and the script id come from the base response block rather than from
            // the rendered block itself.
            var baseResponseBlock = block.BaseResponseBlock;
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;
            // Only these four flags are accumulated. Because they are OR-ed into the segment and
            // nothing here clears them, a flag set by an earlier response stays set for later
            // responses in the same segment. For example, StopRandom on the second response still
            // counts when the fifth is built.
            var cumulativeOptions = baseResponseBlock.Options & (QuestionnaireItemOptions.NoControl | QuestionnaireItemOptions.StopRandom | QuestionnaireItemOptions.StopAutoColumns | QuestionnaireItemOptions.StopSort);
            segmentBuilder.CumulativeItemOptions |= cumulativeOptions;

            // The flags above are added before this check, so an excluded response still
            // contributes them.
            var excludeItem = _responseControl.ShouldDisplay(block, context);

            if (excludeItem == ControlItemType.Exclude)
            {
                return false;
            }

            var groupOptions = baseResponseBlock.Options;
            // When the question sits inside a matrix, MultipleAnswer is cleared from the options
            // passed on for group selection. Whether each category allows multiple answers is
            // still decided in IsMultiple from the segment's question options.
            if (questionBlock.FindTypedParent<IMatrixBlock>() != null)
            {
                groupOptions &= ~QuestionnaireItemOptions.MultipleAnswer;
            }

            // Null means no category list was current and none could be created because there is
            // no parent question.
            var categoryGroupBuilder = await StartGroupWithHeadingAsync(context, questionBlock, groupOptions, segmentBuilder, cancellationToken);
            if (categoryGroupBuilder == null)
            {
                return false;
            }

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            // Inside a list block the rendered block's own runtime id is used, otherwise the base
            // response block's. This id also keys the checked state and the open input id.
            var categoryId = executingBlockContainer.GetRuntimeId(block.FindTypedParent<IListBlock>() != null ? block : baseResponseBlock);
            var categoryBuilder = CreateCategoryBuilder(segmentBuilder, context.Answers(), baseResponseBlock, categoryGroupBuilder, categoryId);
            // A filter is attached only for NoExclude. Any other result that is not Exclude leaves
            // the category without a filter.
            if (excludeItem == ControlItemType.NoExclude)
            {
                categoryBuilder.Filter = _controlHandler.GetFilter(questionBlock as IControlBlockHolder, block.ResponseCode, evaluatorContext);
            }

            // Pointing the container at the category makes the display-text sub-blocks render into
            // this category.
            segmentBuilder.CurrentParagraphBuilderContainer = categoryBuilder;

            await HandleSubBlocksAsync(block.DisplayText, context, cancellationToken);

            var isOpenResponse = baseResponseBlock.Options.HasFlag(QuestionnaireItemOptions.OpenCode);
            if (isOpenResponse)
            {
                RenderOpenOnCategory(segmentBuilder, context.Answers(), categoryBuilder, categoryId);
            }

            if (block.Properties != null)
            {
                RenderProperties(block.Properties, categoryBuilder);
            }

            // Cleared so that later content is not added into this category.
            segmentBuilder.CurrentParagraphBuilderContainer = null;

            return false;
        }

        /// <summary>
        /// Keys are upper-cased with the invariant culture, so "color" and "Color" both become
        /// "COLOR".
        /// </summary>
        private static void RenderProperties(IPropertiesBlock propertiesBlock, ICategoryBuilder categoryBuilder)
        {
            foreach (var propertyKey in propertiesBlock.GetKeys())
            {
                categoryBuilder.AddCustomProperty(propertyKey.ToUpperInvariant(), propertiesBlock.GetValueByKey(propertyKey));
            }
        }

        /// <summary>
        /// Combines the segment's question options, the cumulative flags and the stored answers
        /// into a new category in the given group, then tags it with the base response block's id
        /// as its script id.
        /// </summary>
        private ICategoryBuilder CreateCategoryBuilder(ISegmentBuilder segmentBuilder, IEnumerable<Answer> answers, IResponseBlock baseResponseBlock, ICategoryGroupBuilder categoryGroupBuilder, string categoryId)
        {
            var multiple = IsMultiple(segmentBuilder, baseResponseBlock);
            var open = IsOpen(baseResponseBlock);
            var cumulativeOptions = segmentBuilder.CumulativeItemOptions;
            // StopAutoColumns is accumulated in RenderAsync but plays no part in this flag.
            var noControl = cumulativeOptions.HasFlags(QuestionnaireItemOptions.StopRandom, QuestionnaireItemOptions.NoControl, QuestionnaireItemOptions.StopSort);
            // The checked state comes from the stored answers matched on categoryId, so an answer
            // that was already given is shown again.
            var isAnswer = _currentAnswerHelper.DetermineIfCategoryIsChecked(categoryId, answers);
            var categoryBuilder = categoryGroupBuilder.AddCategory(multiple, noControl, categoryId, isAnswer, open);
            categoryBuilder.AddScriptId(baseResponseBlock.Id);

            return categoryBuilder;
        }

        /// <summary>
        /// For example, a question with MultipleAnswer and a response marked NotMultiple gives
        /// false for that one category, while the question's other categories stay multiple.
        /// </summary>
        private static bool IsMultiple(ISegmentBuilder segmentBuilder, IResponseBlock baseResponseBlock)
        {
            var isMultipleAnswer = segmentBuilder.CurrentQuestionOptions.HasFlag(QuestionnaireItemOptions.MultipleAnswer);
            return isMultipleAnswer && !baseResponseBlock.Options.HasFlag(QuestionnaireItemOptions.NotMultiple);
        }

        private static bool IsOpen(IResponseBlock baseResponseBlock)
        {
            return baseResponseBlock.Options.HasFlag(QuestionnaireItemOptions.OpenCode);
        }

        /// <summary>
        /// Returns the group the category should join. It first makes the category list the current
        /// container and then decides whether to reuse the list's current group or add a new one. A
        /// pending heading is rendered into the chosen group. Returns null when no list is
        /// available.
        /// </summary>
        private async Task<ICategoryGroupBuilder> StartGroupWithHeadingAsync(IExecutionContext context, IQuestionBlock questionBlock, QuestionnaireItemOptions options, ISegmentBuilder segmentBuilder, CancellationToken cancellationToken)
        {
            var categoryListBuilder = GetCategoryListBuilder(context, questionBlock);
            if (categoryListBuilder == null)
            {
                return null;
            }

            segmentBuilder.CurrentParagraphBuilderContainer = categoryListBuilder;
            var currentHeading = segmentBuilder.UseCurrentHeading();
            var transferStartGroup = segmentBuilder.UseTransferedStartGroup();
            // A start-group flag passed on from an earlier block, StartGroup on the options, or a
            // pending heading each ask for a new group.
            var startGroup = transferStartGroup || options.HasFlag(QuestionnaireItemOptions.StartGroup) || currentHeading != null;
            var questionDisplayInOrder = questionBlock.Options.HasFlag(QuestionnaireItemOptions.DisplayInOrder);
            // For example, a response with StartGroup under a question without DisplayInOrder
            // always gets a new group. With DisplayInOrder, or with no trigger at all, the current
            // group is reused, and a group is added only when none exists yet.
            var categoryGroupBuilder = !startGroup || questionDisplayInOrder
                ? categoryListBuilder.CurrentGroup ?? categoryListBuilder.AddGroup(questionBlock)
                : categoryListBuilder.AddGroup(questionBlock);

            // The container is switched to the group first, so the heading's sub-blocks render
            // into that group.
            if (currentHeading != null)
            {
                segmentBuilder.CurrentParagraphBuilderContainer = categoryGroupBuilder;
                await HandleSubBlocksAsync(currentHeading, context, cancellationToken);
            }

            return categoryGroupBuilder;
        }

        /// <summary>
        /// For categoryId "r12" the text input id is "r12-open". Its stored value is prefilled, it
        /// is typed Open, and it is marked required when category "r12" is checked. It is placed in
        /// the category's current paragraph.
        /// </summary>
        private void RenderOpenOnCategory(ISegmentBuilder segmentBuilder, IEnumerable<Answer> answers, ICategoryBuilder categoryBuilder, string categoryId)
        {
            var inputItemId = string.Format(CultureInfo.InvariantCulture, "{0}-open", categoryId);
            var openValue = _currentAnswerHelper.FindAnswerValue(inputItemId, answers);
            var openBuilder = _openBuilderFactory.CreateOpenBuilder(segmentBuilder, inputItemId, openValue, QuickCodeQuestionType.Open);
            segmentBuilder.AddConstraint(openBuilder, ConstraintName.InputType, QuickCodeQuestionType.Open.ToString());
            segmentBuilder.AddConstraint(openBuilder, ConstraintName.RequiredWhenChecked, categoryId);

            categoryBuilder.CurrentParagraphBuilder.AddContentBuilder<Open>(openBuilder);
        }

        /// <summary>
        /// Returns the list the next category should join. If the current paragraph already holds a
        /// category list, that list is reused. Otherwise a new list is built and registered as an
        /// input item. Returns null when there is no current list and no question.
        /// </summary>
        private ICategoryListBuilder GetCategoryListBuilder(IExecutionContext context, IQuestionBlock questionBlock)
        {
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var categoryGroupBuilder = segmentBuilder.CurrentGroupBuilder;
            // A paragraph is added to the current group when it has none, even when the method
            // then returns null.
            var currentParagraphBuilder = categoryGroupBuilder.CurrentParagraphBuilder ?? categoryGroupBuilder.AddParagraphBuilder(null);
            var categoryListBuilder = currentParagraphBuilder.CurrentContentBuilder as ICategoryListBuilder;

            if (categoryListBuilder != null)
            {
                return categoryListBuilder;
            }

            if (questionBlock == null)
            {
                return null;
            }

            // The question is passed as the group start only when it carries StartGroup.
            var startGroup = questionBlock.Options.HasFlag(QuestionnaireItemOptions.StartGroup) ? questionBlock : null;

            var runtimeId = executingBlockContainer.GetRuntimeId(questionBlock);
            // For a question with runtime id "q3", the stored answer is looked up under "q3-m".
            var inputItemId = string.Format(CultureInfo.InvariantCulture, "{0}-m", runtimeId);
            var answer = _currentAnswerHelper.FindAnswerValue(inputItemId, context.Answers());
            categoryListBuilder = _categoryListBuilderFactory.CreateCategoryListBuilder(segmentBuilder, runtimeId, "categories", startGroup, answer);

            SetCategoryListDirective(context, questionBlock, categoryListBuilder);
            AddCategoryListConstraints(evaluatorContext, questionBlock, categoryListBuilder, segmentBuilder);

            var inputItemGroup = segmentBuilder.CurrentGroupBuilder;
            // The list must sit in an input-items group. When the current group holds other
            // content, a new group named "categorylist" is added for it.
            if (inputItemGroup.ContentType != GroupContentType.InputItems)
            {
                inputItemGroup = segmentBuilder.AddGroupBuilder(GroupContentType.InputItems, "categorylist");
            }

            var paragraphBuilder = inputItemGroup.AddParagraphBuilder(null, "categories");
            paragraphBuilder.AddContentBuilder<CategoryList>(categoryListBuilder);
            // A list counts as an input item only when it is newly created here, not when an
            // existing list is reused.
            segmentBuilder.RegisterInputItem();

            return categoryListBuilder;
        }

        /// <summary>
        /// Looks up the directive registered for the question's QuestionType and stores it on the
        /// list.
        /// </summary>
        private static void SetCategoryListDirective(IExecutionContext context, IQuestionBlock questionBlock, IRenderingDirectivesContainer categoryListBuilder)
        {
            if (categoryListBuilder == null)
            {
                return;
            }

            var directivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
            var directive = directivesRegistry.GetDirectiveForQuestionType(questionBlock.QuestionType);
            categoryListBuilder.Directive = directive;
        }

        /// <summary>
        /// ValidCategory is always added, with no value. The iteration count is added only inside a
        /// repeat whose count is positive. Required is "optional" when the question has
        /// NoAnswerAllowed, otherwise "required".
        /// </summary>
        private void AddCategoryListConstraints(IEvaluatorContext evaluatorContext, IQuestionBlock questionBlock, IConstraintContainer categoryListBuilder, ISegmentBuilder segmentBuilder)
        {
            segmentBuilder.AddConstraint(categoryListBuilder, ConstraintName.ValidCategory, null);

            if (evaluatorContext.CurrentRepeat is IExecutingRepeat executingRepeat && executingRepeat.NumberOfPossibleIterations > 0)
            {
                segmentBuilder.AddConstraint(categoryListBuilder, ConstraintName.NumberOfPossibleIterations, executingRepeat.NumberOfPossibleIterations.ToString());
            }

            var requirementConstraint = questionBlock.Options.HasFlag(QuestionnaireItemOptions.NoAnswerAllowed) ? "optional" : "required";
            segmentBuilder.AddConstraint(categoryListBuilder, ConstraintName.Required, requirementConstraint);

            var minRangeBlock = questionBlock.GetConstraint<IRangeBlock>(InputItemConstraintType.Minimum);
            if (minRangeBlock != null)
            {
                // Range expressions are evaluated now against the evaluator context and written
                // with the invariant culture. For example, 1.5 becomes "1.5" and 2 becomes "2".
                var minString = _expressionEvaluator.EvaluateArgument(minRangeBlock.RangeValue, evaluatorContext).ToDouble().ToString(CultureInfo.InvariantCulture);
                segmentBuilder.AddConstraint(categoryListBuilder, ConstraintName.Minimum, minString);
            }

            var maxRangeBlock = questionBlock.GetConstraint<IRangeBlock>(InputItemConstraintType.Maximum);
            if (maxRangeBlock != null)
            {
                var maxString = _expressionEvaluator.EvaluateArgument(maxRangeBlock.RangeValue, evaluatorContext).ToDouble().ToString(CultureInfo.InvariantCulture);
                segmentBuilder.AddConstraint(categoryListBuilder, ConstraintName.Maximum, maxString);
            }
        }
    }
}

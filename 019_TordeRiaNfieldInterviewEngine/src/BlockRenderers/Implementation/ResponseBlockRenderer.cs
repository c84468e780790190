/*
 * Renders one response (category) of a closed question onto the screen being built. Render first
 * finds the question that owns the response, either directly or through a shared category list,
 * and the default-language copy of the response. It then checks exclusion and finds or creates the
 * category list on the current paragraph, with a group inside it. Next it adds the category with
 * its checked state, renders the display text into it and, for open categories, adds a text field.
 * Steps hand their render target to each other through the segment's
 * CurrentParagraphBuilderContainer, which Render sets back to null once the category is done.
 */
using System.Globalization;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.ResponseBlock)]
    internal sealed class ResponseBlockRenderer : CompoundBlockRendererBase<IResponseBlock>
    {
        private readonly IParagraphContentBuilderFactory _categoryListBuilderFactory;
        private readonly IOpenBuilderFactory _openBuilderFactory;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IControlHandler _controlHandler;
        private readonly ICurrentAnswerHelper _currentAnswerHelper;
        private readonly IBlockFinder _blockFinder;

        public ResponseBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IParagraphContentBuilderFactory categoryListBuilderFactory, IOpenBuilderFactory openBuilderFactory, IExpressionEvaluator expressionEvaluator, IControlHandler controlHandler, ICurrentAnswerHelper currentAnswerHelper, IBlockFinder blockFinder)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(categoryListBuilderFactory, "categoryListBuilderFactory");
            Ensure.ArgumentNotNull(openBuilderFactory, "openBuilderFactory");
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            Ensure.ArgumentNotNull(controlHandler, "controlHandler");
            Ensure.ArgumentNotNull(currentAnswerHelper, "currentAnswerHelper");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");

            _categoryListBuilderFactory = categoryListBuilderFactory;
            _openBuilderFactory = openBuilderFactory;
            _expressionEvaluator = expressionEvaluator;
            _controlHandler = controlHandler;
            _currentAnswerHelper = currentAnswerHelper;
            _blockFinder = blockFinder;
        }

        /// <summary>
        /// Returns false on every path. Nothing is added to the screen when the item is excluded or
        /// when no category list can be obtained, which happens when no owning question is found.
        /// </summary>
        protected override bool Render(IResponseBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var questionBlock = FindQuestionBlock(block, context);
            // Option flags, exclusion and grouping are all read from this default-language block,
            // while the display text still comes from the block being rendered.
            var baseResponseBlock = FindBaseResponseBlock(block);

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            if (ExcludeThisItem(baseResponseBlock, questionBlock, screenBuilder, evaluatorContext))
            {
                return false;
            }

            var categoryGroupBuilder = StartGroupWithHeading(context, questionBlock, baseResponseBlock);
            if (categoryGroupBuilder == null)
            {
                return false;
            }

            // Only the ShowOpenCode and Selected bits are accumulated on the segment, and this
            // must happen before CreateCategoryBuilder. That method reads ShowOpenCode from the
            // accumulated value, so once one category sets it, later categories in the same
            // segment see it too.
            QuestionnaireItemOptions activeCategoryOptions = baseResponseBlock.Options & (QuestionnaireItemOptions.ShowOpenCode | QuestionnaireItemOptions.Selected);
            screenBuilder.CurrentSegmentBuilder.CumulativeItemOptions |= activeCategoryOptions;

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            // Inside a list block the executing block's own runtime id is used. Otherwise the id
            // comes from the default-language block, so a translated category gets the same id,
            // and therefore the same stored answer, as its default-language counterpart.
            string categoryId = executingBlockContainer.GetRuntimeId(block.FindTypedParent<IListBlock>() != null ? block : baseResponseBlock);
            var answerHistory = context.GetExtension<IAnswerHistory>();
            var categoryBuilder = CreateCategoryBuilder(screenBuilder, answerHistory, baseResponseBlock, categoryGroupBuilder, categoryId);
            // Makes the category the render target, so the sub-blocks of the display text rendered
            // next land inside it.
            screenBuilder.CurrentSegmentBuilder.CurrentParagraphBuilderContainer = categoryBuilder;

            HandleSubBlocks(block.DisplayText, context);

            //render an open category if needed.
            if ((baseResponseBlock.Options & QuestionnaireItemOptions.Open) > 0)
            {
                RenderOpenOnCategory(screenBuilder, answerHistory, categoryBuilder, categoryId);
            }

            screenBuilder.CurrentSegmentBuilder.CurrentParagraphBuilderContainer = null;
            return false;
        }

        /// <summary>
        /// The checked state is looked up from the current answers by the category's runtime id.
        /// </summary>
        private ICategoryBuilder CreateCategoryBuilder(IScreenBuilder screenBuilder, IAnswerHistory answerHistory, IResponseBlock baseResponseBlock, ICategoryGroupBuilder categoryGroupBuilder, string categoryId)
        {
            bool isMultiple = IsMultiple(screenBuilder, baseResponseBlock);
            bool showOpenCode = !((screenBuilder.CurrentSegmentBuilder.CumulativeItemOptions & QuestionnaireItemOptions.ShowOpenCode) == 0);
            bool isChecked = _currentAnswerHelper.DetermineIfCategoryIsChecked(categoryId, answerHistory.Current);

            return categoryGroupBuilder.AddCategory(isMultiple, showOpenCode, categoryId, isChecked);
        }

        /// <summary>
        /// A category is multi-select only when the question is Multiple and the category is not
        /// SingleOpen. For example, a SingleOpen category on a Multiple question is added with
        /// isMultiple false.
        /// </summary>
        private static bool IsMultiple(IScreenBuilder screenBuilder, IResponseBlock baseResponseBlock)
        {
            bool used = ((screenBuilder.CurrentQuestionOptions & QuestionnaireItemOptions.Multiple) != 0);
            return used && (baseResponseBlock.Options & QuestionnaireItemOptions.SingleOpen) == 0;
        }

        /// <summary>
        /// Returns null when there is no category list builder, which makes Render skip the
        /// category.
        /// </summary>
        private ICategoryGroupBuilder StartGroupWithHeading(IExecutionContext context, IQuestionBlock questionBlock, IResponseBlock baseResponseBlock)
        {
            ICategoryListBuilder categoryListBuilder = GetCategoryListBuilder(context, questionBlock);
            if (categoryListBuilder == null)
            {
                return null;
            }

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            screenBuilder.CurrentSegmentBuilder.CurrentParagraphBuilderContainer = categoryListBuilder;
            // Both the heading and the transferred start group are fetched into locals before the
            // condition, so the call to UseTransferedStartGroup is never skipped by
            // short-circuiting when another condition is already true.
            var headingBlock = screenBuilder.UseCurrentHeading();
            bool useTransiferedStartGroup = screenBuilder.UseTransferedStartGroup();
            bool createNewGroup = useTransiferedStartGroup || ((baseResponseBlock.Options & QuestionnaireItemOptions.StartGroup) != 0) || (headingBlock != null);
            ICategoryGroupBuilder categoryGroupBuilder;
            if (!createNewGroup)
            {
                // Without a start-group trigger the category joins the list's current group, and a
                // group is created only when the list has none yet.
                categoryGroupBuilder = categoryListBuilder.CurrentGroup ?? categoryListBuilder.AddGroup(questionBlock.CategoryOrder);
            }
            else
            {
                categoryGroupBuilder = categoryListBuilder.AddGroup(questionBlock.CategoryOrder);
            }

            if (headingBlock != null)
            {
                // The heading is rendered into the new group, so it appears as that group's
                // caption content rather than as a category.
                screenBuilder.CurrentSegmentBuilder.CurrentParagraphBuilderContainer = categoryGroupBuilder;
                HandleSubBlocks(headingBlock, context);
            }
            return categoryGroupBuilder;
        }

        private void RenderOpenOnCategory(IScreenBuilder screenBuilder, IAnswerHistory answerHistory, ICategoryBuilder categoryBuilder, string categoryId)
        {
            string openId = string.Format(CultureInfo.InvariantCulture, "{0}-open", categoryId);
            string openAnswer = _currentAnswerHelper.FindAnswerValue(openId, answerHistory.Current);

            var openBuilder = _openBuilderFactory.CreateOpenBuilder(screenBuilder, openId, openAnswer, QuickCodeQuestionType.Open);
            screenBuilder.AddConstraint(openBuilder, Interview.ConstraintName.QuestionType, QuickCodeQuestionType.Open.ToString());
            screenBuilder.AddConstraint(openBuilder, Interview.ConstraintName.ParentId, categoryId);

            categoryBuilder.CurrentParagraphBuilder.AddContentBuilder<Open>(openBuilder);
        }

        /// <summary>
        /// Returns true only when ExcludeIfZero is unset on the block and the control handler
        /// reports exclusion. If such a skipped item carries StartGroup, the start group is handed
        /// on, and StartGroupWithHeading later picks it up through UseTransferedStartGroup for the
        /// next category that is rendered.
        /// </summary>
        private bool ExcludeThisItem(IResponseBlock block, IBlock questionBlock, IScreenBuilder screenBuilder,IEvaluatorContext evaluatorContext)
        {
            bool excludeIfZero = (block.Options & QuestionnaireItemOptions.ExcludeIfZero) != 0;
            bool renderThisItem = !excludeIfZero && _controlHandler.ExcludeThisItem(questionBlock as IControlBlockHolder, block.DisplayCode, evaluatorContext);

            if (renderThisItem && (block.Options & QuestionnaireItemOptions.StartGroup) > 0)
            {
                screenBuilder.TransferUnrenderedStartGroup();
            }

            return renderThisItem;
        }

        private ICategoryListBuilder GetCategoryListBuilder(IExecutionContext context, IQuestionBlock questionBlock)
        {
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();

            // Ensures the current group has a paragraph, so that consecutive categories can find
            // the category list already placed there.
            var paragraphBuilder = (segmentBuilder.CurrentGroupBuilder.CurrentParagraphBuilder ?? segmentBuilder.CurrentGroupBuilder.AddParagraphBuilder(null)) as IParagraphContentContainer;
            // Reusing an existing list keeps all categories of one question in one list. A new
            // list is built only for the first category.
            var categoryListBuilder = paragraphBuilder.CurrentContentBuilder as ICategoryListBuilder;
            if (categoryListBuilder != null)
            {
                return categoryListBuilder;
            }

            if (questionBlock == null)
            {
                return null;
            }

            // Categories keep the question's own order only when it has the Rotate option, and
            // otherwise they are listed ascending.
            Order categoryOrder = ((questionBlock.Options & QuestionnaireItemOptions.Rotate) != 0) ? questionBlock.CategoryOrder : Order.Ascending;
            string runtimeId = executingBlockContainer.GetRuntimeId(questionBlock);
            categoryListBuilder = _categoryListBuilderFactory.CreateCategoryListBuilder(screenBuilder, runtimeId, "categories", categoryOrder);

            AddCategoryListConstraints(evaluatorContext, questionBlock, categoryListBuilder, screenBuilder);

            var groupBuilder = segmentBuilder.CurrentGroupBuilder;
            // The list must sit in an InputItems group, so a new group is opened when the current
            // one holds other content.
            if (groupBuilder.ContentType != GroupContentType.InputItems)
            {
                groupBuilder = segmentBuilder.AddGroupBuilder(GroupContentType.InputItems, "categorylist");
            }

            groupBuilder.AddParagraphBuilder(null, "categories").AddContentBuilder<CategoryList>(categoryListBuilder);
            // Registered once, when the list is created, not for every category added to it.
            segmentBuilder.RegisterInputItem();

            return categoryListBuilder;
        }

        private void AddCategoryListConstraints(IEvaluatorContext evaluatorContext, IQuestionBlock questionBlock, IConstraintContainer categoryListBuilder, IScreenBuilder screenBuilder)
        {
            //Mustanswer
            string mussAnswer = (questionBlock.Options & QuestionnaireItemOptions.Optional) == 0 ? "required" : "optional";
            screenBuilder.AddConstraint(categoryListBuilder, Interview.ConstraintName.Mustanswer, mussAnswer);

            //Min
            var rangeConstraint = questionBlock.GetConstraint<IRangeBlock>(InputItemConstraintType.Min);
            if (rangeConstraint != null)
            {
                // Evaluated to a double and written with the invariant culture, so 1.5 becomes
                // "1.5" even where the current culture uses a decimal comma.
                double minValue = _expressionEvaluator.EvaluateArgument(rangeConstraint.RangeValue, evaluatorContext, null).ToDouble();
                string min = minValue.ToString(CultureInfo.InvariantCulture);
                screenBuilder.AddConstraint(categoryListBuilder, Interview.ConstraintName.Min, min);
            }

            //Max
            var maxRangeConstraint = questionBlock.GetConstraint<IRangeBlock>(InputItemConstraintType.Max);
            if (maxRangeConstraint != null)
            {
                string max = _expressionEvaluator.EvaluateArgument(maxRangeConstraint.RangeValue, evaluatorContext, null).ToDouble().ToString(CultureInfo.InvariantCulture);
                screenBuilder.AddConstraint(categoryListBuilder, Interview.ConstraintName.Max, max);
            }
        }

        /// <summary>
        /// Returns null for a null block or when neither a question nor a list block encloses it.
        /// </summary>
        private IQuestionBlock FindQuestionBlock(IBlock block, IExecutionContext context)
        {
            if (block == null)
            {
                return null;
            }

            IQuestionBlock questionBlock = block.FindTypedParent<IQuestionBlock>();
            if (questionBlock == null)
            {
                IListBlock listBlock = block.FindTypedParent<IListBlock>();
                if (listBlock != null)
                {
                    var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
                    // For a category in a shared list, the search continues from the block that is
                    // currently referencing the list, found through the list's executing instance.
                    var activeListReference = (IExecutingCategoryListReference)executingBlockContainer.GetExecutingBlock(listBlock.ExecutionId, false);
                    questionBlock = FindQuestionBlock(activeListReference.ActiveCategoryListReference, context);
                }
            }

            // If this is a category list -> dig out the question too
            if (questionBlock != null && questionBlock.QuestionType == QuickCodeQuestionType.CategoryList)
            {
                // The lookup by question number replaces the list-typed question with the question
                // of that number.
                questionBlock = _blockFinder.FindQuestion(block, questionBlock.QuestionNumber, null, true);
            }

            return questionBlock;
        }

        /// <summary>
        /// Maps a response inside a language block to the default-language response with the same
        /// DisplayCode, and falls back to the block itself when no match is found.
        /// </summary>
        private IResponseBlock FindBaseResponseBlock(IResponseBlock block)
        {
            var languageBlock = block.FindTypedParent<ILanguageBlock>();
            if (languageBlock == null)
            {
                //we are outside a language block. just return the block
                return block;
            }

            //we are in a language block. So find the field in the default language
            IQuestionBlock questionBlock = block.FindTypedParent<IQuestionBlock>();
            IResponseBlock baseResponseBlock;
            if (questionBlock != null)
            {
                questionBlock = _blockFinder.FindQuestion(block, questionBlock.QuestionNumber, null, true);
                // Matched by DisplayCode within the default-language question.
                baseResponseBlock = _blockFinder.FindResponseBlock(questionBlock, block.DisplayCode);
                return baseResponseBlock ?? block;
            }

            IListBlock categoryListBlock = block.FindTypedParent<IListBlock>();
            if (categoryListBlock != null)
            {
                categoryListBlock = _blockFinder.FindCategoryList(block, categoryListBlock.ListId, null);
                baseResponseBlock = _blockFinder.FindResponseBlock(categoryListBlock, block.DisplayCode);
                return baseResponseBlock ?? block;
            }

            //We did not find the question or categoryList. just return the block
            return block;
        }
    }
}

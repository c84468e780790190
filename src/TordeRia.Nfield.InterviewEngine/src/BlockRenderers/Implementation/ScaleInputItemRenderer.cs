/*
 * Builds the on-screen input for scale questions, either as a standalone question or as a scale
 * item inside a form. Both paths create a category list builder named "scales" and attach the
 * scale rendering directive. They then register a required or optional constraint, place the list
 * in an input-items group, and add one category per scale point, each checked according to the
 * interview's current answers. The compound path also renders the item's directive and option
 * blocks first and points the segment's rendering-directives and paragraph containers at the new
 * builders. It then renders the form item's first child before the scale points and its remaining
 * children after them, clearing both containers at the end.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Scale)]
    internal class ScaleInputItemRenderer : IQuestionTypeInputItemRenderer
    {
        private readonly IParagraphContentBuilderFactory _categoryListBuilderFactory;
        private readonly IBlockRendererRegistry _blockRendererRegistry;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IQuestionDataFactory _questionDataFactory;
        private readonly ICurrentAnswerHelper _currentAnswerHelper;
        /// <summary>
        /// Scale length used when a standalone question has no Maximum range constraint.
        /// </summary>
        private const int DefaultNumberOfItems = 7;

        public ScaleInputItemRenderer(IParagraphContentBuilderFactory categoryListBuilderFactory, IBlockRendererRegistry blockRendererRegistry, IExpressionEvaluator expressionEvaluator, IQuestionDataFactory questionDataFactory, ICurrentAnswerHelper currentAnswerHelper)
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

        public void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Only Scale questions are accepted; any other type throws before anything is added to
            // the screen.
            if (block.QuestionType != QuickCodeQuestionType.Scale)
            {
                throw new ArgumentException("Invalid question type", "block");
            }

            // NoAnswerAllowed makes the scale optional; without it the category list is
            // constrained as required.
            var required = !block.Options.HasFlag(QuestionnaireItemOptions.NoAnswerAllowed);
            var executingBlocks = context.GetExtension<IExecutingBlockContainer>();
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;

            // add category
            var blockId = executingBlocks.GetRuntimeId(block);
            var categoryListBuilder = CreateBuilder(segmentBuilder, blockId);
            var directiveRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
            var directive = directiveRegistry.GetDirectiveForQuestionType(QuickCodeQuestionType.Scale);
            categoryListBuilder.Directive = directive;

            // add category group
            var categoryGroupBuilder = GetCategoryGroupBuilder(categoryListBuilder, required, segmentBuilder);

            // render categories
            var rangeConstraint = block.GetConstraint<IRangeBlock>(InputItemConstraintType.Maximum);
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            // The maximum is an expression evaluated at render time, and the int cast below
            // truncates its double result: 5.9 yields 5 cells, and a value of zero or less yields
            // none.
            var numberOfItems = rangeConstraint == null ? DefaultNumberOfItems : _expressionEvaluator.EvaluateArgument(rangeConstraint.RangeValue, evaluatorContext).ToDouble();
            RenderScaleCells(blockId, block.Options, context, categoryGroupBuilder, (int)numberOfItems);
        }

        private static ICategoryGroupBuilder GetCategoryGroupBuilder(ICategoryListBuilder categoryListBuilder, bool required, ISegmentBuilder segmentBuilder)
        {
            // The Required constraint is added to the segment before the list is placed in a
            // group, with the value "required" or "optional".
            var routingConstraintValue = required ? "required" : "optional";
            segmentBuilder.AddConstraint(categoryListBuilder, ConstraintName.Required, routingConstraintValue);

            var gb = segmentBuilder.CurrentGroupBuilder;
            // The current group is reused only when it already holds input items; otherwise a new
            // input-items group is started so the categories are not placed among other content.
            if (gb.ContentType != GroupContentType.InputItems)
            {
                gb = segmentBuilder.AddGroupBuilder(GroupContentType.InputItems, string.Empty);
            }
            gb.AddParagraphBuilder(null, "categories").AddContentBuilder(categoryListBuilder);
            segmentBuilder.RegisterInputItem();
            // Returns a fresh group inside the category list; the callers add the scale cells and
            // labels to it.
            return categoryListBuilder.AddGroup(null);
        }

        private ICategoryListBuilder CreateBuilder(ISegmentBuilder segmentBuilder, string blockId)
        {
            return _categoryListBuilderFactory.CreateCategoryListBuilder(segmentBuilder, blockId, "scales", null, null);
        }

        public Task RenderCompoundInputItemsAsync(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context, string javaScriptExpression, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(baseBlock, "baseBlock");
            Ensure.ArgumentNotNull(context, "context");

            // The check is on the base block's item definition, not on block. It runs before the
            // async part, so the exception is thrown directly rather than through the returned
            // task.
            if (baseBlock.ItemDefinition.ItemType != QuickCodeQuestionType.Scale)
            {
                throw new ArgumentException("Invalid question type", "block");
            }

            return DoRenderCompoundInputItemsAsync(block, baseBlock, context, cancellationToken);
        }

        private async Task DoRenderCompoundInputItemsAsync(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context, CancellationToken cancellationToken)
        {
            var parentQuestion = baseBlock.FindTypedParent<IQuestionBlock>();
            // Inside a form, the scale is required only if neither the parent question nor this
            // item definition allows no answer.
            var required = !parentQuestion.Options.HasFlag(QuestionnaireItemOptions.NoAnswerAllowed) && !baseBlock.ItemDefinition.Options.HasFlag(QuestionnaireItemOptions.NoAnswerAllowed);

            var executingBlocks = context.GetExtension<IExecutingBlockContainer>();
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;

            // add category
            var blockId = executingBlocks.GetRuntimeId(baseBlock);
            var categoryListBuilder = CreateBuilder(segmentBuilder, blockId);
            var currentSegmentBuilder = screenBuilder.CurrentSegmentBuilder;
            // Makes the new category list the target for rendering directives while this item
            // renders; the target is reset to null at the end of this method.
            currentSegmentBuilder.SetCurrentRenderingDirectivesContainer(categoryListBuilder);
            var directiveRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
            // Clears the local directive before this item's own directive and option blocks
            // render; the Scale directive is read only after they have run.
            directiveRegistry.SetLocalDirective(null);

            // render UI directive and options
            await RenderUiRenderAndOptionsAsync(baseBlock, context, cancellationToken);
            var directive = directiveRegistry.GetDirectiveForQuestionType(QuickCodeQuestionType.Scale);
            categoryListBuilder.Directive = directive;

            // add category group
            var categoryGroupBuilder = GetCategoryGroupBuilder(categoryListBuilder, required, segmentBuilder);
            categoryGroupBuilder.AddLabel(LabelPosition.Before);
            // With the group as the current paragraph container, the first child's content is
            // added after the before label and ahead of the scale cells.
            currentSegmentBuilder.CurrentParagraphBuilderContainer = categoryGroupBuilder;

            // first sub-block (before the scale definition)
            await HandleBlockAsync(block.FirstChild.Element, context, cancellationToken);

            // render categories
            var scaleItemDefinition = baseBlock.GetConstraint<IScaleItemDefinitionBlock>(InputItemConstraintType.ScaleDefinition);
            // Cell ids use the base block's runtime id, and the multiple and open-code settings
            // come from the item definition's options rather than the question's.
            RenderScaleCells(executingBlocks.GetRuntimeId(baseBlock), baseBlock.ItemDefinition.Options, context, categoryGroupBuilder, scaleItemDefinition.NumberOfItems.Value);
            categoryGroupBuilder.AddLabel(LabelPosition.After);
            currentSegmentBuilder.CurrentParagraphBuilderContainer = categoryGroupBuilder;

            // other sub-blocks (after the scale definition)
            var subBlock = block.FirstChild.NextSibling;
            while (subBlock != null)
            {
                await HandleBlockAsync(subBlock.Element, context, cancellationToken);
                subBlock = subBlock.NextSibling;
            }
            // Both containers are reset after the last sub-block, so later rendering no longer
            // targets this scale's builders.
            currentSegmentBuilder.CurrentParagraphBuilderContainer = null;
            screenBuilder.CurrentSegmentBuilder.SetCurrentRenderingDirectivesContainer(null);
        }

        private async Task RenderUiRenderAndOptionsAsync(IInputItemConstraintContainer container, IExecutionContext context, CancellationToken cancellationToken)
        {
            // The directive block renders before the options block when both are present; each one
            // is optional.
            var renderingDirectiveBlock = container.GetConstraint<IRenderingDirectiveBlock>(InputItemConstraintType.RenderingDirective);
            if (renderingDirectiveBlock != null)
            {
                await RenderBlockAsync(context, renderingDirectiveBlock, cancellationToken);
            }
            var renderingOptionsBlock = container.GetConstraint<IUserInterfaceOptionsBlock>(InputItemConstraintType.RenderingOptions);
            if (renderingOptionsBlock != null)
            {
                await RenderBlockAsync(context, renderingOptionsBlock, cancellationToken);
            }
        }

        private Task RenderBlockAsync(IExecutionContext context, IDocumentElement<IBlock> uiRenderBlock, CancellationToken cancellationToken)
        {
            var renderer = _blockRendererRegistry.GetRendererForBlockType(uiRenderBlock.Element.BlockType);
            return renderer.RenderAsync(uiRenderBlock.Element, context, cancellationToken);
        }

        private Task HandleBlockAsync(IBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // find block renderer
            var renderer = _blockRendererRegistry.GetRendererForBlockType(block.BlockType);
            // render
            return renderer.RenderAsync(block.Element, context, cancellationToken);
        }

        private void RenderScaleCells(string blockId, QuestionnaireItemOptions options, IExecutionContext context, ICategoryGroupBuilder categoryGroupBuilder, int numberOfItems)
        {
            var multiple = options.HasFlag(QuestionnaireItemOptions.MultipleAnswer);
            var optionCloseEnd = options.HasFlag(QuestionnaireItemOptions.OpenCode);
            // Creates one category per point, numbered from 1 with invariant formatting: a block
            // id of "Q5" with three items gives "Q5-1", "Q5-2" and "Q5-3". Each one's checked
            // state is what DetermineIfCategoryIsChecked reports for the current answers.
            for (var i = 0; i < numberOfItems; i++)
            {
                var id = String.Format(CultureInfo.InvariantCulture, "{0}-{1}", blockId, (i + 1));
                var isChecked = _currentAnswerHelper.DetermineIfCategoryIsChecked(id, context.Answers());
                categoryGroupBuilder.AddCategory(multiple, true, id, isChecked, optionCloseEnd);
            }
        }

        public TordeRia.Nfield.InterviewEngine.InterviewExecution.IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple)
        {
            // questionType is ignored; every scale item gets code-style question data with the
            // given id, multiple flag and record position.
            return _questionDataFactory.CreateQuestionDataCodes(id, multiple, recordPosition);
        }
    }
}

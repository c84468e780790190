/*
 * Renders the input control for Open, Alpha, Number and Line questions, either for a standalone
 * question block or as one item of a compound form item, and creates the matching answer data
 * item. Both render paths first create an open builder, place it in an input-items group paragraph
 * on the current segment and pre-fill it with any stored answer for the block's runtime id. They
 * then set the rendering directive and add constraints through the segment builder: required or
 * optional, input type, repeat iterations, input length and numeric bounds. Bounds come from the
 * field's length and fraction and are tightened by range blocks whose expressions can be evaluated
 * at render time.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Alpha)]
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Number)]
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Open)]
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Line)]
    internal class OpenInputItemRenderer : IQuestionTypeInputItemRenderer
    {
        private readonly IOpenBuilderFactory _openBuilderFactory;
        /// <summary>
        /// Protected so that derived renderers, which may override the virtual render methods, can
        /// look up renderers and evaluate expressions.
        /// </summary>
        protected readonly IBlockRendererRegistry _blockRendererRegistry;
        protected readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IQuestionDataFactory _questionDataFactory;
        private readonly ICurrentAnswerHelper _currentAnswerHelper;

        public OpenInputItemRenderer(
            IOpenBuilderFactory openBuilderFactory,
            IBlockRendererRegistry blockRendererRegistry,
            IExpressionEvaluator expressionEvaluator,
            IQuestionDataFactory questionDataFactory,
            ICurrentAnswerHelper currentAnswerHelper)
        {
            Ensure.ArgumentNotNull(openBuilderFactory, "openBuilderFactory");
            Ensure.ArgumentNotNull(blockRendererRegistry, "blockRendererRegistry");
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            Ensure.ArgumentNotNull(questionDataFactory, "questionDataFactory");
            Ensure.ArgumentNotNull(currentAnswerHelper, "currentAnswerHelper");

            _openBuilderFactory = openBuilderFactory;
            _blockRendererRegistry = blockRendererRegistry;
            _expressionEvaluator = expressionEvaluator;
            _questionDataFactory = questionDataFactory;
            _currentAnswerHelper = currentAnswerHelper;
        }

        public virtual void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Rejects any type other than Open, Number, Alpha or Line before a builder is added to
            // the screen.
            EnsureValidQuestionType(block.QuestionType);

            IOpenBuilder openBuilder = CreateBuilder(block, block.QuestionType, context);

            SetRenderingDirectiveToOpenBuilder(block, context, openBuilder);

            // An item is required unless the question carries the NoAnswerAllowed option.
            var required = !block.Options.HasFlag(QuestionnaireItemOptions.NoAnswerAllowed);
            string requiredValue = required ? "required" : "optional";

            AddRequiredAndTypeConstraints(openBuilder, block.QuestionType, requiredValue);
            AddConstraints(openBuilder, block.QuestionType, block.Field, block, context);
        }

        public virtual async Task RenderCompoundInputItemsAsync(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context, string javaScriptExpression, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(baseBlock, "baseBlock");
            Ensure.ArgumentNotNull(context, "context");

            // The type is validated on the base block's item definition, because that definition
            // supplies the type, field and constraints used below.
            EnsureValidQuestionType(baseBlock.ItemDefinition.ItemType);

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;
            IOpenBuilder openBuilder = CreateBuilder(baseBlock, baseBlock.ItemDefinition.ItemType, context);

            // The JavaScript expression becomes the builder's filter for this compound item.
            openBuilder.Filter = javaScriptExpression;

            // The directive is looked up from the question type of block, while the builder and
            // constraints come from baseBlock.
            SetRenderingDirectiveToOpenBuilder(block, context, openBuilder);

            // Makes openBuilder the current rendering-directives container, so the directive
            // applied after the children are rendered lands on this builder.
            segmentBuilder.SetCurrentRenderingDirectivesContainer(openBuilder);
            var questionBlock = baseBlock.FindTypedParent<IQuestionBlock>();
            
            // Required only if neither the parent question nor this item definition has
            // NoAnswerAllowed; either flag makes the item optional.
            var required = !questionBlock.Options.HasFlag(QuestionnaireItemOptions.NoAnswerAllowed)
                           && !baseBlock.ItemDefinition.Options.HasFlag(QuestionnaireItemOptions.NoAnswerAllowed);

            var requiredValue = required ? "required" : "optional";
            AddRequiredAndTypeConstraints(openBuilder, baseBlock.ItemDefinition.ItemType, requiredValue);
            AddConstraints(openBuilder, baseBlock.ItemDefinition.ItemType, baseBlock.ItemDefinition.Field, baseBlock, context);

            // Pointing the paragraph container at openBuilder sends the first child's output into
            // the label placed before the input; the later children follow the "after" label.
            openBuilder.AddLabel(LabelPosition.Before);
            segmentBuilder.CurrentParagraphBuilderContainer = openBuilder;

            // block.FirstChild is dereferenced without a check, so a compound item must have at
            // least one child.
            await HandleBlockAsync(block.FirstChild.Element, context, cancellationToken);

            openBuilder.AddLabel(LabelPosition.After);
            IDocumentElement<IBlock> subBlock = block.FirstChild.NextSibling;
            while (subBlock != null)
            {
                await HandleBlockAsync(subBlock.Element, context, cancellationToken);
                subBlock = subBlock.NextSibling;
            }

            // Clears the paragraph redirection and closes the paragraph before directive and
            // option blocks are rendered.
            segmentBuilder.CurrentParagraphBuilderContainer = null;
            segmentBuilder.CurrentGroupBuilder.EndCurrentParagraph();
            // Runs while openBuilder is still the rendering-directives container, because the
            // directive is assigned to that container; it is reset only afterwards.
            await RenderUiRenderAndOptionsAsync(baseBlock, context, cancellationToken);
            segmentBuilder.SetCurrentRenderingDirectivesContainer(null);
        }

        private static void SetRenderingDirectiveToOpenBuilder(IInputItem block, IExecutionContext context, IRenderingDirectivesContainer openBuilder)
        {
            var renderingDirectivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
            // Resets the registry's local directive before the per-type lookup, so these two calls
            // must stay in this order.
            renderingDirectivesRegistry.SetLocalDirective(null);
            string renderingDirective = renderingDirectivesRegistry.GetDirectiveForQuestionType(block.QuestionType);

            openBuilder.Directive = renderingDirective;
        }

        private async Task RenderUiRenderAndOptionsAsync(IFormItemBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // After an explicit rendering-directive block is rendered, the current container's
            // directive is read back from the registry for the block's question type.
            IRenderingDirectiveBlock directive = block.GetConstraint<IRenderingDirectiveBlock>(InputItemConstraintType.RenderingDirective);
            if (directive != null)
            {
                await RenderBlockAsync(context, directive, cancellationToken);

                var screenBuilder = context.GetExtension<IScreenBuilder>();
                var renderingDirectivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
                screenBuilder.CurrentSegmentBuilder.CurrentRenderingDirectivesContainer.
                    Directive = renderingDirectivesRegistry.GetDirectiveForQuestionType(block.QuestionType);
            }

            IUserInterfaceOptionsBlock options = block.GetConstraint<IUserInterfaceOptionsBlock>(InputItemConstraintType.RenderingOptions);
            if (options != null)
            {
                await RenderBlockAsync(context, options, cancellationToken);
            }
        }

        /// <summary>
        /// Renders a constraint block by looking up the renderer for its element's block type.
        /// </summary>
        protected Task<bool> RenderBlockAsync(IExecutionContext context, IDocumentElement<IBlock> uiRenderBlock, CancellationToken cancellationToken)
        {
            IBlockRenderer renderer = _blockRendererRegistry.GetRendererForBlockType(uiRenderBlock.Element.BlockType);
            return renderer.RenderAsync(uiRenderBlock.Element, context, cancellationToken);
        }

        public IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple)
        {
            // Open gives a text item created with the string option, Alpha a text item without it,
            // and Number and Line a value item.
            bool createStringOption = questionType == QuickCodeQuestionType.Open;
            if (createStringOption || questionType == QuickCodeQuestionType.Alpha)
            {
                return _questionDataFactory.CreateQuestionDataText(id, recordPosition, createStringOption);
            }
            return _questionDataFactory.CreateQuestionDataValue(id, recordPosition);
        }

        /// <summary>
        /// Upper bound limited by how many digits the field holds. Example: Length 5, Fraction 2
        /// gives (10^5 - 1) / 10^2 = 999.99. A Maximum constraint can lower this but never raise
        /// it, because of Math.Min.
        /// </summary>
        protected double GetRangeConstraintMaximum(IInputItemConstraintContainer inputItemConstraintContainer, IExecutionContext context, IField field)
        {
            double maxValueByLength = (Math.Pow(10, field.Length) - 1) / Math.Pow(10, field.Fraction);
            double maxValueFromConstraint = GetRangeConstraintValue(InputItemConstraintType.Maximum, inputItemConstraintContainer, context, maxValueByLength);
            return Math.Min(maxValueFromConstraint, maxValueByLength);
        }

        /// <summary>
        /// Returns defaultValue when there is no range block of this type, or when the expression
        /// depends on the interview and has no fixed value while rendering.
        /// </summary>
        private double GetRangeConstraintValue(InputItemConstraintType rangeType, IInputItemConstraintContainer inputItemConstraintContainer, IExecutionContext context, double defaultValue)
        {
            IRangeBlock rangeBlock = inputItemConstraintContainer.GetConstraint<IRangeBlock>(rangeType);
            if (rangeBlock == null)
            {
                return defaultValue;
            }
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            IExpressionEvaluatorResult evaluationResult = _expressionEvaluator.EvaluateArgument(rangeBlock.RangeValue, evaluatorContext);
            return evaluationResult.IsInterviewDependent
                ? defaultValue
                : evaluationResult.ToDouble();
        }

        private void AddConstraints(IOpenBuilder openBuilder, QuickCodeQuestionType itemType, IField field, IInputItemConstraintContainer inputItemConstraintContainer, IExecutionContext context)
        {
            ISegmentBuilder segmentBuilder = openBuilder.SegmentBuilder;
            IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
            
            // The iteration count is sent only inside a repeat that reports more than zero
            // possible iterations.
            if (evaluatorContext.CurrentRepeat is IExecutingRepeat currentRepeat && currentRepeat.NumberOfPossibleIterations > 0)
            {
                segmentBuilder.AddConstraint(openBuilder, ConstraintName.NumberOfPossibleIterations, currentRepeat.NumberOfPossibleIterations.ToString());
            }

            if (itemType == QuickCodeQuestionType.Number ||
                itemType == QuickCodeQuestionType.Alpha)
            {
                // Example: Length 5, Fraction 2 gives an input length of 6; Fraction 0 keeps it at
                // 5.
                var inputLength = field.Length + (field.Fraction > 0 ? 1 : 0); // checks point/negative for number fields
                segmentBuilder.AddConstraint(openBuilder, ConstraintName.InputLength, inputLength.ToString(CultureInfo.InvariantCulture));
            }

            if (itemType == QuickCodeQuestionType.Number)
            {
                AddNumberConstraints(openBuilder, field, inputItemConstraintContainer, context);
            }

            // Line items are bounded below by 0 and above by the same field-derived maximum used
            // for numbers.
            if (itemType == QuickCodeQuestionType.Line)
            {
                segmentBuilder.AddConstraint(openBuilder, ConstraintName.Minimum, "0");
                var maximum = GetRangeConstraintMaximum(inputItemConstraintContainer, context, field);
                segmentBuilder.AddConstraint(openBuilder, ConstraintName.Maximum, maximum.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Every rendered item gets both constraints; the input type is the enum name, such as
        /// "Number".
        /// </summary>
        private static void AddRequiredAndTypeConstraints(IOpenBuilder openBuilder, QuickCodeQuestionType itemType, string requiredValue)
        {
            openBuilder.SegmentBuilder.AddConstraint(openBuilder, ConstraintName.Required, requiredValue);
            openBuilder.SegmentBuilder.AddConstraint(openBuilder, ConstraintName.InputType, itemType.ToString());
        }

        private void AddNumberConstraints(IOpenBuilder openBuilder, IField field, IInputItemConstraintContainer inputItemConstraintContainer, IExecutionContext context)
        {
            ISegmentBuilder builder = openBuilder.SegmentBuilder;

            // Without a Range constraint, or if it evaluates to an empty string, the default
            // minimum stays 0.
            double negativeMax = 0;
            string range = string.Empty;
            IRangeBlock rangeBlockConstraint = inputItemConstraintContainer.GetConstraint<IRangeBlock>(InputItemConstraintType.Range);
            if (rangeBlockConstraint != null)
            {
                var evaluatorContext = context.GetExtension<IEvaluatorContext>();
                // The Range expression is evaluated to text and sent as is, so the Range
                // constraint is added even when it is empty.
                range = _expressionEvaluator.EvaluateArgument(rangeBlockConstraint.RangeValue, evaluatorContext).ToString();
                if (!string.IsNullOrEmpty(range))
                {
                    // One digit is reserved for the minus sign. Example: Length 5, Fraction 2
                    // gives -((10^4 - 1) / 10^2) = -99.99.
                    negativeMax = -((Math.Pow(10, field.Length - 1) - 1) / Math.Pow(10, field.Fraction));
                }   
            }
            builder.AddConstraint(openBuilder, ConstraintName.Range, range);

            // A Minimum constraint with a fixed value overrides negativeMax; an
            // interview-dependent one keeps it.
            var minimum = GetRangeConstraintValue(InputItemConstraintType.Minimum, inputItemConstraintContainer, context, negativeMax);
            builder.AddConstraint(openBuilder, ConstraintName.Minimum, minimum.ToString(CultureInfo.InvariantCulture));

            var maximum = GetRangeConstraintMaximum(inputItemConstraintContainer, context, field);
            builder.AddConstraint(openBuilder, ConstraintName.Maximum, maximum.ToString(CultureInfo.InvariantCulture));

            // Computed as Length minus Fraction. Example: Length 5, Fraction 2 gives 3.
            int numberOfDecimals = field.Length - field.Fraction;
            builder.AddConstraint(openBuilder, ConstraintName.NumberOfDecimals, numberOfDecimals.ToString(CultureInfo.InvariantCulture));

            builder.AddConstraint(openBuilder, ConstraintName.FractionLength, field.Fraction.ToString(CultureInfo.InvariantCulture));
        }

        private IOpenBuilder CreateBuilder(IBlock block, QuickCodeQuestionType questionType, IExecutionContext context)
        {
            // Creates the builder with the current answer for this block's runtime id, then adds
            // it to the screen and registers it as an input item on the current segment.
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;
            var executingBlocks = context.GetExtension<IExecutingBlockContainer>();
            var runtimeId = executingBlocks.GetRuntimeId(block);

            IOpenBuilder openBuilder =
                _openBuilderFactory.CreateOpenBuilder(segmentBuilder, runtimeId, _currentAnswerHelper.FindAnswerValue(runtimeId, context.Answers()), questionType);

            IGroupBuilder currentGroupBuilder = screenBuilder.CurrentSegmentBuilder.CurrentGroupBuilder;
            // Reuses the current group when it already holds input items, so consecutive inputs
            // share one "open-group"; otherwise a new group is started.
            if (currentGroupBuilder.ContentType != GroupContentType.InputItems)
                currentGroupBuilder = screenBuilder.CurrentSegmentBuilder.AddGroupBuilder(GroupContentType.InputItems, "open-group");

            currentGroupBuilder.AddParagraphBuilder(null, "container open").AddContentBuilder<Open>(openBuilder);
            screenBuilder.CurrentSegmentBuilder.RegisterInputItem();

            return openBuilder;
        }

        /// <summary>
        /// Looks up the renderer by the block's type and renders the block's Element.
        /// </summary>
        protected Task<bool> HandleBlockAsync(IBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            IBlockRenderer renderer = _blockRendererRegistry.GetRendererForBlockType(block.BlockType);
            return renderer.RenderAsync(block.Element, context, cancellationToken);
        }

        private static void EnsureValidQuestionType(QuickCodeQuestionType type)
        {
            // Matches the four question types for which this class is registered.
            if (!type.IsOneOf(QuickCodeQuestionType.Open,
                             QuickCodeQuestionType.Number,
                             QuickCodeQuestionType.Alpha,
                             QuickCodeQuestionType.Line))
            {
                throw new ArgumentException("Invalid question type", "type");
            }
        }
    }
}

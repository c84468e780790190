/*
 * Renders open-answer input items (date, number, text and the Other type) onto the screen being
 * built, either for a plain question or for one item of a compound question. Both paths first
 * create an open builder, which is placed in an input-items group and registered with the current
 * segment. They then attach constraints as name/value strings: required or optional, the type
 * name, and for numbers and dates the length and range limits derived from the answer field. The
 * compound path also routes the item's child blocks into the open builder and resets the segment's
 * container settings when it finishes. CreateDataItem picks the answer storage shape for the same
 * question types.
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
	/// These four types match the ones EnsureValidQuestionType accepts; a type added to one list
	/// but not the other makes rendering throw for it.
	/// </summary>
	[QuestionInputItemRendererDefinition(QuickCodeQuestionType.Date)]
	[QuestionInputItemRendererDefinition(QuickCodeQuestionType.Number)]
	[QuestionInputItemRendererDefinition(QuickCodeQuestionType.Text)]
	[QuestionInputItemRendererDefinition(QuickCodeQuestionType.Other)]
	internal class OpenInputItemRenderer : IQuestionTypeInputItemRenderer
	{
		public OpenInputItemRenderer(IOpenBuilderFactory openBuilderFactory, IBlockRendererRegistry blockRendererRegistry,
		                             IExpressionEvaluator expressionEvaluator, IQuestionDataFactory questionDataFactory,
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

		public void RenderInputItems(IQuestionBlock block, IExecutionContext context)
		{
			Ensure.ArgumentNotNull(block, "block");
			Ensure.ArgumentNotNull(context, "context");
			EnsureValidQuestionType(block.QuestionType);
			// Creating the builder also places it on the screen and registers it as an input item,
			// so it has to exist before any constraint is attached.
			IOpenBuilder builder = CreateBuilder(block, block.QuestionType, context);
			// Option bit value 2 marks the question optional, and the input is required only when
			// that bit is clear; e.g. Options 3 gives 3 & 2 = 2, so "optional".
			bool required = ((long)block.Options & 2L) == 0L;
			string requiredValue = required ? "required" : "optional";
			IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();
			AddRequiredAndTypeConstraints(builder, block.QuestionType, screenBuilder, requiredValue);
			AddConstraints(builder, block.QuestionType, block.Field, block, context);
		}

		/// <summary>
		/// Renders one item of a compound question: baseBlock's item definition supplies the type,
		/// field, options and constraints, while block supplies the child blocks and the question
		/// type whose default directive sizes the input.
		/// </summary>
		public void RenderCompoundInputItems(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context)
		{
			Ensure.ArgumentNotNull(block, "block");
			Ensure.ArgumentNotNull(baseBlock, "baseBlock");
			Ensure.ArgumentNotNull(context, "context");
			// The type is checked from the item definition, not from the question.
			EnsureValidQuestionType(baseBlock.ItemDefinition.ItemType);
			//Questions always specify type of question in the <question> element, even if it is a compound question
			//so we need to get the type fromt the <item> element
			IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();

			IOpenBuilder openBuilder = CreateBuilder(baseBlock, baseBlock.ItemDefinition.ItemType, context);
			var renderingDirectivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
			//Compound input items always use .default rendering directive when subitems are rendered 
			//This is done to ensure that the input item itself is always consistently sized
			var baseRenderingDirective = renderingDirectivesRegistry.GetDefaultDirectiveForQuestionType(block.QuestionType);
			openBuilder.Directive = baseRenderingDirective;
			// The open builder stays the segment's rendering-directives container until the last
			// line of this method sets it back to null.
			screenBuilder.CurrentSegmentBuilder.SetCurrentRenderingDirectivesContainer(openBuilder);
			IQuestionBlock questionBlock = baseBlock.FindTypedParent<IQuestionBlock>();
			// The item is optional if either the enclosing question or the item itself has option
			// bit 2 set; it is required only when both bits are clear.
			bool required = ((long)questionBlock.Options & 2L) == 0L &&
			                ((long)baseBlock.ItemDefinition.Options & 2L) == 0L;
			string requiredValue = required ? "required" : "optional";
			AddRequiredAndTypeConstraints(openBuilder, baseBlock.ItemDefinition.ItemType, screenBuilder, requiredValue);
			AddConstraints(openBuilder, baseBlock.ItemDefinition.ItemType, baseBlock.ItemDefinition.Field, baseBlock, context);
			openBuilder.AddLabel(LabelPosition.CompoundPre);
			ISegmentBuilder currentSegmentBuilder = screenBuilder.CurrentSegmentBuilder;
			// With the open builder as paragraph container, child renderers that write paragraphs
			// (PictureBlockRenderer, for one) put their content inside the input item. The first
			// child sits between the pre and post labels, and block must have at least one child,
			// because FirstChild is dereferenced.
			currentSegmentBuilder.CurrentParagraphBuilderContainer = openBuilder;
			HandleBlock(block.FirstChild.Element, context);
			openBuilder.AddLabel(LabelPosition.CompoundPost);
			// Every child after the first renders after the post label, still inside the open
			// builder.
			for (IDocumentElement<IBlock> current = block.FirstChild.NextSibling; current != null; current = current.NextSibling)
			{
				HandleBlock(current.Element, context);
			}
			// The container is cleared and the group's current paragraph is ended before the
			// item's own rendering-directive and UI-options blocks are rendered.
			currentSegmentBuilder.CurrentParagraphBuilderContainer = null;
			currentSegmentBuilder.CurrentGroupBuilder.EndCurrentParagraph();
			RenderUiRenderAndOptions(baseBlock, context);
			screenBuilder.CurrentSegmentBuilder.SetCurrentRenderingDirectivesContainer(null);
		}

		/// <summary>
		/// Renders the item's rendering-directive block and then its user-interface-options block,
		/// each only if present, through the renderer registered for its block type.
		/// </summary>
		private void RenderUiRenderAndOptions(IInputItemConstraintContainer container, IExecutionContext context)
		{
			IRenderingDirectiveBlock renderingDirective =
				container.GetConstraint<IRenderingDirectiveBlock>(InputItemConstraintType.RenderingDirective);
			if (renderingDirective != null)
			{
				RenderBlock(context, renderingDirective);
			}
			IUserInterfaceOptionsBlock userInterfaceOptions =
				container.GetConstraint<IUserInterfaceOptionsBlock>(InputItemConstraintType.UserInterfaceOptions);
			if (userInterfaceOptions != null)
			{
				RenderBlock(context, userInterfaceOptions);
			}
		}

		private void RenderBlock(IExecutionContext context, IDocumentElement<IBlock> uiRenderBlock)
		{
			IBlockRenderer registryForBlockType = _blockRendererRegistry.GetRendererForBlockType(uiRenderBlock.Element.BlockType);
			registryForBlockType.Render(uiRenderBlock.Element, context);
		}

		/// <summary>
		/// Text gets text storage with the multiple flag set, Date gets text storage without it,
		/// and Number and Other get value storage; e.g. Date yields CreateQuestionDataText(id,
		/// recordPosition, false).
		/// </summary>
		public IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple)
		{
			bool multiple2 = questionType == QuickCodeQuestionType.Text;
			bool createText = multiple2 || questionType == QuickCodeQuestionType.Date;
			if (createText)
			{
				return _questionDataFactory.CreateQuestionDataText(id, recordPosition, multiple2);
			}
			return _questionDataFactory.CreateQuestionDataValue(id, recordPosition);
		}

		private void AddConstraints(IOpenBuilder openBuilder, QuickCodeQuestionType itemType, IField field,
		                            IInputItemConstraintContainer inputItemConstraintContainer, IExecutionContext context)
		{
			IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();
			//Length value for number and date; Number of characters
			if (itemType == QuickCodeQuestionType.Number || itemType == QuickCodeQuestionType.Date)
			{
				// The length allows one extra character when the field has fraction digits; e.g.
				// Length 5 with Fraction 2 gives "6", and Length 4 with Fraction 0 gives "4". Text
				// items get no length constraint here.
				int val = field.Length + (field.Fraction > 0 ? 1 : 0);
				screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemLength,
				                            val.ToString(CultureInfo.InvariantCulture));
			}
			//Range value for number
			if (itemType == QuickCodeQuestionType.Number)
			{
				AddNumberConstraints(openBuilder, field, inputItemConstraintContainer, context);
			}
			//Default rows values for Other
			if (itemType == QuickCodeQuestionType.Other)
			{
				// Other items always get fixed defaults of 0 rows and 80 columns.
				screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemRows, "0");
				screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemColumns, "80");
			}
		}

		private static void AddRequiredAndTypeConstraints(IOpenBuilder openBuilder, QuickCodeQuestionType itemType,
		                                                  IScreenBuilder screenBuilder, string requiredValue)
		{
			screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemRequiredOptions, requiredValue);
			// The type constraint is the enum member's name, e.g. "Number".
			screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemType, itemType.ToString());
		}

		/// <summary>
		/// Adds five constraints in a fixed order: lower bound, upper bound, exclusions,
		/// whole-digit count and decimal-digit count. A bound comes from the item's range
		/// expression, evaluated now, or else from a default.
		/// </summary>
		private void AddNumberConstraints(IOpenBuilder openBuilder, IField field,
		                                  IInputItemConstraintContainer inputItemConstraintContainer, IExecutionContext context)
		{
			IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
			IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();
			double num = 0d;
			// Without a lower-range block the lower bound is "0".
			string value = "0";
			var rangeLower = inputItemConstraintContainer.GetConstraint<IRangeBlock>(InputItemConstraintType.RangeLower);
			if (rangeLower != null)
			{
				num = _expressionEvaluator.EvaluateArgument(rangeLower.RangeValue, evaluatorContext, null).ToDouble();
				value = num.ToString(CultureInfo.InvariantCulture);
			}
			screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemRangeLower, value);
			// The default upper bound is the largest value the field's digits can hold, with
			// Length counting all digits including the fraction; e.g. Length 5, Fraction 2:
			// (100000 - 1) / 100 = 999.99.
			double num2 = (Math.Pow(10.0, field.Length) - 1.0)/Math.Pow(10.0, field.Fraction);
			string value2 = num2.ToString(CultureInfo.InvariantCulture);
			var rangeHigher = inputItemConstraintContainer.GetConstraint<IRangeBlock>(InputItemConstraintType.RangeHigher);
			if (rangeHigher != null)
			{
				value2 = _expressionEvaluator.EvaluateArgument(rangeHigher.RangeValue, evaluatorContext, null).ToDouble().
				                              ToString(CultureInfo.InvariantCulture);
			}
			screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemRangeHigher, value2);

			// Exclusions default to an empty string; when present, the evaluated result's
			// ToString() is used without the invariant culture the bounds use.
			string valueExclusions = string.Empty;
			IRangeBlock rangeExclusion = inputItemConstraintContainer.GetConstraint<IRangeBlock>(InputItemConstraintType.RangeExclusion);
			if (rangeExclusion != null)
			{
				valueExclusions = _expressionEvaluator.EvaluateArgument(rangeExclusion.RangeValue, evaluatorContext, null).ToString();
			}
			screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemExclusions, valueExclusions);

			// Whole digits are Length minus Fraction, so Length 5 with Fraction 2 gives 3 whole
			// and 2 decimal digits.
			int val = field.Length - field.Fraction;
			screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemWholeLength, val.ToString(CultureInfo.InvariantCulture));
				screenBuilder.AddConstraint(openBuilder, ConstraintName.InputItemDecimalLength,
				                            field.Fraction.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Builds the open builder with the block's runtime id and the answer found for that id in
		/// the current answer history, then attaches it to the screen.
		/// </summary>
		private IOpenBuilder CreateBuilder(IBlock block, QuickCodeQuestionType questionType, IExecutionContext context)
		{
			IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();
			IAnswerHistory answerHistory = context.GetExtension<IAnswerHistory>();
			IExecutingBlockContainer executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
			string runtimeId = executingBlockContainer.GetRuntimeId(block);
			IOpenBuilder openBuilder = _openBuilderFactory.CreateOpenBuilder(screenBuilder, runtimeId,
			                                                                 _currentAnswerHelper.FindAnswerValue(runtimeId,
			                                                                                                      answerHistory.Current),
			                                                                 questionType);
			IGroupBuilder groupBuilder = screenBuilder.CurrentSegmentBuilder.CurrentGroupBuilder;
			// Consecutive open items share the current group when it already holds input items;
			// otherwise a new "open-group" input-items group is started.
			if (groupBuilder.ContentType != GroupContentType.InputItems)
			{
				groupBuilder = screenBuilder.CurrentSegmentBuilder.AddGroupBuilder(GroupContentType.InputItems, "open-group");
			}
			groupBuilder.AddParagraphBuilder(null, "container open").AddContentBuilder<Open>(openBuilder);
			screenBuilder.CurrentSegmentBuilder.RegisterInputItem();
			return openBuilder;
		}

		/// <summary>
		/// Renders a child block through the renderer registered for its block type.
		/// </summary>
		private void HandleBlock(IBlock block, IExecutionContext context)
		{
			IBlockRenderer registryForBlockType = _blockRendererRegistry.GetRendererForBlockType(block.BlockType);
			registryForBlockType.Render(block.Element, context);
		}

		/// <summary>
		/// Accepts only the four types the class attributes register; any other throws
		/// ArgumentException.
		/// </summary>
		private static void EnsureValidQuestionType(QuickCodeQuestionType type)
		{
			if (type != QuickCodeQuestionType.Text && type != QuickCodeQuestionType.Number && type != QuickCodeQuestionType.Date &&
			    type != QuickCodeQuestionType.Other)
			{
				throw new ArgumentException("Invalid question type", "type");
			}
		}

		#region Fields

		private readonly IOpenBuilderFactory _openBuilderFactory;
		private readonly IBlockRendererRegistry _blockRendererRegistry;
		private readonly IExpressionEvaluator _expressionEvaluator;
		private readonly IQuestionDataFactory _questionDataFactory;
		private readonly ICurrentAnswerHelper _currentAnswerHelper;
		#endregion



	}
}

/*
 * Keeps one ExecutingBlock per block execution id in the shared state and derives two values from
 * the document tree: a runtime id string and a record field position. Both are built recursively
 * up the parent chain, with each block type adding its own part to its parent's result. Repeats,
 * matrices, subroutines and category lists read their ExecutingBlock, so their results depend on
 * activation and repetition state. Subroutine and list blocks restart from the call or reference
 * site recorded there instead of from their document parent.
 */
using System;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;
using System.Globalization;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation {
	[Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
	internal class ExecutingBlockContainer : ExecutionContextExtensionBase<IExecutingBlockContainer, ExecutingBlockContainerState>, IExecutingBlockContainer {
		private readonly IBlockFinder _blockFinder;
		private readonly IArgumentHelper _argumentHelper;

		public ExecutingBlockContainer (IBlockFinder blockFinder, IArgumentHelper argumentHelper)
		{
			Ensure.ArgumentNotNull (blockFinder, "blockFinder");
			
			_blockFinder = blockFinder;
			_argumentHelper = argumentHelper;
		}

		public IExecutingBlock GetExecutingBlock (long id)
		{
			return GetExecutingBlock(id, true);
		}

		/// <summary>
		/// Without createIfNotFound, a missing id gives null. The one-argument overload creates a
		/// missing entry instead, adding a new inactive ExecutingBlock to the state.
		/// </summary>
		public IExecutingBlock GetExecutingBlock (long id, bool createIfNotFound)
		{
			IExecutingBlock executingBlock;
			if (!State.ExecutingBlocks.TryGetValue (id, out executingBlock) && createIfNotFound)
			{
				executingBlock = new ExecutingBlock ();
				State.ExecutingBlocks.Add (id, executingBlock);
			}
			return executingBlock;
		}

		/// <summary>
		/// Ids concatenate per-level parts: a question numbered 5 inside repetition 2 of a
		/// top-level repeat yields "R2Q5". Block, If, Filter, call subroutine and list reference
		/// blocks add nothing and pass their parent's id through. Unlisted types give an empty
		/// string, so blocks beneath them get ids with no prefix.
		/// </summary>
		public string GetRuntimeId(IBlock block) {
			Ensure.ArgumentNotNull (block, "block");

			switch (block.BlockType) {
				case BlockType.CategoryList:
					return GetRuntimeId (block as IListBlock);
				case BlockType.Filter:
				case BlockType.If:
					return GetRuntimeId (block as IIfBlock);
				case BlockType.FormItem:
					return GetRuntimeId (block as IFormItemBlock);
				case BlockType.Question:
					return GetRuntimeId (block as IQuestionBlock);
				case BlockType.Repeat:
					return GetRuntimeId (block as IRepeatBlock);
				case BlockType.Matrix:
					return GetRuntimeId (block as IMatrixBlock, true);
				case BlockType.Response:
					return GetRuntimeId (block as IResponseBlock);
				case BlockType.Save:
				case BlockType.Quota:
					return GetRuntimeId (block as ISaveBlock);
				case BlockType.Button:
					return GetRuntimeId (block as IButtonBlock);
				case BlockType.Subroutine:
					return GetRuntimeId (block as ISubroutineBlock);
				case BlockType.CallSubroutine:
					return GetRuntimeId (block as ICallSubroutineBlock);
				case BlockType.UseCategoryListReference:
				case BlockType.CategoryListReference:
					return GetRuntimeId (block as ICategoryListReferenceBlock);
				case BlockType.Page:
				case BlockType.Endpage:
					return GetPageRuntimeId(block);
				case BlockType.Header:
					return GetRuntimeId (block as IHeaderBlock);
				case BlockType.Block:
					return GetRuntimeId (block as IBlockBlock);
				default:
					return string.Empty;
			}
		}

		private string GetPageRuntimeId(IBlock block)
		{
			var parent = GetParentRuntimeId(block);
			return string.Format(CultureInfo.InvariantCulture, "{0}P{1}", parent, block.ExecutionId);
		}

		private string GetRuntimeId (IHeaderBlock block) {
			var runtimeId = GetParentRuntimeId(block);
			return string.Format(CultureInfo.InvariantCulture, "{0}H{1}", runtimeId, block.ExecutionId);
		}

		private string GetRuntimeId (IBlockBlock block) {
			return GetParentRuntimeId(block);
		}

		private string GetRuntimeId (IFormItemBlock block)
		{
			var runtimeId = GetParentRuntimeId (block);
			return string.Format (CultureInfo.InvariantCulture, "{0}F{1}", runtimeId, block.IndexInForm);
		}

		private string GetRuntimeId (IIfBlock block)
		{
			return GetParentRuntimeId (block);
		}

		private string GetRuntimeId (IListBlock block)
		{
			// A category list's id comes from the list reference that activated it rather than
			// from its document parent; asking while it is inactive or unknown throws.
			var listRuntimeId = GetExecutingBlock(block.ExecutionId, false);
			if (listRuntimeId == null || !listRuntimeId.Active)
				throw new InvalidOperationException("Cannot get id of inactive block");

			return listRuntimeId.GetRuntimeId (this);
		}

		private string GetRuntimeId (IQuestionBlock block)
		{
			// For language questions, the id is built from the block the finder returns for the
			// same question number.
			if (block.QuestionType == QuickCodeQuestionType.Language)
				block = _blockFinder.FindQuestion(block, block.QuestionNumber, null, true);

			var runtimeId = GetParentRuntimeId (block);
			return string.Format (CultureInfo.InvariantCulture, "{0}Q{1}", runtimeId, block.QuestionNumber);
		}

		private string GetRuntimeId (IMatrixBlock block, bool mustBeActive)
		{
			var runtimeId = GetParentRuntimeId (block);

			// A positive MatrixRepetitionNumber from the respondent answers overrides the matrix's
			// own repetition state.
			var respondentAnswers = ExecutionContext.GetExtension<IRespondentAnswers>();
			if (respondentAnswers.MatrixRepetitionNumber > 0)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}R{1}", runtimeId, respondentAnswers.MatrixRepetitionNumber);
			}

			var executingBlock = GetExecutingBlock (block.ExecutionId, false);
			// GetRuntimeId passes mustBeActive as true, so an inactive or unknown matrix yields an
			// empty id.
			if (executingBlock == null || (mustBeActive && !executingBlock.Active))
				return string.Empty;

			return string.Format (CultureInfo.InvariantCulture, "{0}R{1}", runtimeId, executingBlock.CurrentRepetition);
		}

		private string GetRuntimeId (IRepeatBlock block)
		{
			var runtimeId = GetParentRuntimeId (block);
			var executingBlock = GetExecutingBlock (block.ExecutionId, false);
			// Unlike a matrix, an inactive repeat still gets an id, with repetition 1 taken from
			// CurrentRepetition.
			if (executingBlock == null)
				return string.Empty;

			return string.Format (CultureInfo.InvariantCulture, "{0}R{1}", runtimeId, executingBlock.CurrentRepetition);

		}

		private string GetRuntimeId (IResponseBlock block)
		{
			var runtimeId = GetParentRuntimeId (block);
			return string.Format (CultureInfo.InvariantCulture, "{0}-{1}", runtimeId, block.ResponseCode);
		}

		private string GetRuntimeId (ISaveBlock block)
		{
			// Save and quota blocks share the id of their Source block.
			return GetRuntimeId (block.Source);
		}

		private string GetRuntimeId (IButtonBlock block)
		{
			var runtimeId = GetParentRuntimeId (block);
			var evaluator = ExecutionContext.GetExtension<IEvaluatorContext>();
			// The button's Value is evaluated and rounded when the id is built; value 2 under
			// top-level question 3 gives "Q3-2".
			var buttonValue = _argumentHelper.GetRoundedIntegerArgumentValue(evaluator, block.Value);
			return string.Format (CultureInfo.InvariantCulture, "{0}-{1}", runtimeId, buttonValue);
		}

		private string GetRuntimeId (ISubroutineBlock block)
		{
			var executingBlock = GetExecutingBlock(block.ExecutionId, false);
			if (executingBlock == null)
				return string.Empty;
			// The prefix comes from the call site held in the ExecutingBlock, not from the
			// subroutine's parent, followed by S and its CurrentOrder. Without an ExecutingBlock
			// the id is empty.
			return string.Format(CultureInfo.InvariantCulture, "{0}S{1}", executingBlock.GetRuntimeId (this), executingBlock.CurrentOrder);
		}

		private string GetRuntimeId (ICallSubroutineBlock block)
		{
			return GetParentRuntimeId(block);
		}

		private string GetRuntimeId(ICategoryListReferenceBlock block)
		{
			return GetParentRuntimeId(block);
		}


		private string GetParentRuntimeId (IBlock block)
		{
		    // A block without a parent element ends the recursion with an empty prefix.
		    return block.Parent != null && block.Parent.Element != null ? GetRuntimeId(block.Parent.Element) : string.Empty;
		}

		/// <summary>
		/// A child's own position is shifted by parent - 1, with Position 0 meaning no enclosing
		/// offset: a question at 3 inside a record at 10 lands at 12. Unlisted types pass their
		/// parent's position through.
		/// </summary>
		public IField GetCurrentRecordPosition (IBlock block)
		{
			Ensure.ArgumentNotNull (block, "block");
			switch (block.BlockType) {
				case BlockType.CallSubroutine:
					return GetCurrentRecordPosition (block as ICallSubroutineBlock);
				case BlockType.FormItem:
					return GetCurrentRecordPosition (block as IFormItemBlock);
				case BlockType.Question:
					return GetCurrentRecordPosition (block as IQuestionBlock);
				case BlockType.Repeat:
				case BlockType.Matrix:
					return GetCurrentRecordPosition (block as IRepeatBlock);
				case BlockType.Subroutine:
					return GetCurrentRecordPosition (block as ISubroutineBlock);
				case BlockType.Record:
					return GetCurrentRecordPosition(block as IRecordBlock);
				case BlockType.Multi:
					return GetCurrentRecordPosition(block as IMultiBlock);
				case BlockType.UseButtons:
					return GetCurrentRecordPosition(block as IUseButtonsBlock);
				default:
					return GetParentCurrentRecordPosition (block);
			}

		}

		private IField GetCurrentRecordPosition (ICallSubroutineBlock block)
		{
			Ensure.ArgumentNotNull(block, "block");
			var parentField = GetParentCurrentRecordPosition (block);
			// Only Position is carried into the combined field; Length, Fraction and Options stay
			// at their defaults.
			if (parentField.Position == 0)
				return block.Field;
			return new Field {Position = parentField.Position - 1 + block.Field.Position};
		}

		private IField GetCurrentRecordPosition (IFormItemBlock block)
		{
			Ensure.ArgumentNotNull (block, "block");
			var parentField = GetParentCurrentRecordPosition(block);
			if (parentField.Position == 0)
				return block.ItemDefinition.Field;
			return new Field
			{
				Position = parentField.Position - 1 + block.ItemDefinition.Field.Position, 
				Length = block.ItemDefinition.Field.Length, 
				Fraction = block.ItemDefinition.Field.Fraction, 
				Options = block.ItemDefinition.Field.Options
			};
		}

		private IField GetCurrentRecordPosition (IQuestionBlock block)
		{
			Ensure.ArgumentNotNull (block, "block");
			var parentField = GetParentCurrentRecordPosition (block);
			// A question without its own field reports the enclosing field unchanged.
			if (block.Field == null) {
				return parentField;
			}
			if (parentField.Position == 0)
				return block.Field;
			return new Field
			{
				Position = parentField.Position - 1 + block.Field.Position, 
				Length = block.Field.Length, 
				Fraction = block.Field.Fraction, 
				Options = block.Field.Options
			};
		}

		private IField GetCurrentRecordPosition(IMultiBlock block)
		{
			return GetField(block, block.Field);
		}

		private IField GetCurrentRecordPosition (IRepeatBlock block)
		{
			// An unknown or inactive repeat or matrix throws, because its current repetition is
			// needed for the offset.
			var executingBlock = GetExecutingBlock (block.ExecutionId, false);
			if (executingBlock == null || !executingBlock.Active)
				throw new InvalidOperationException("Cannot get record position of inactive block");

			// Each repetition gets an equal slice of the field by integer division: Position 100,
			// Length 30 and Count 3 give slices of 10, so repetition 2 at top level starts at 110.
			var repeatSize = block.Field.Length / block.Count;
			var position = block.Field.Position;
			var parentField = GetParentCurrentRecordPosition (block);
			if (parentField.Position > 0) {
				position += parentField.Position - 1;
			}
			position += (executingBlock.CurrentRepetition-1)*repeatSize;
			return new Field{Position = position};
		}

		private IField GetCurrentRecordPosition (ISubroutineBlock block)
		{
			Ensure.ArgumentNotNull (block, "block");
			// With no executing blocks at all, the position is 0, meaning no offset.
			if (State.ExecutingBlocks.Count == 0)
				return new Field();
			// This overload creates a missing entry, and a new entry is inactive, so the check
			// below then throws for a subroutine that was never activated.
			var executingBlock = GetExecutingBlock(block.ExecutionId);
			if (!executingBlock.Active)
				throw new InvalidOperationException("Cannot get record position of inactive block");

			// The position is that of the call site the subroutine returns to, so its body is laid
			// out relative to the calling block's field.
			return new Field{Position = executingBlock.GetRecordPosition (this)};
		}

		private IField GetCurrentRecordPosition(IRecordBlock block)
		{
			Ensure.ArgumentNotNull(block, "block");
			var parentField = GetParentCurrentRecordPosition(block);
			if (block.Field == null) {
				// A record without a field yields the enclosing position.
				return parentField;
			}
			if (parentField.Position == 0)
				return block.Field;
			return new Field
			{
				Position = parentField.Position - 1 + block.Field.Position,
				Length = block.Field.Length,
				Fraction = block.Field.Fraction,
				Options = block.Field.Options
			};
		}

		private IField GetCurrentRecordPosition(IUseButtonsBlock block)
		{
			return GetField(block, block.Field);
		}

		private IField GetField(IBlock block, IField field)
		{
			Ensure.ArgumentNotNull(block, "block");
			// The enclosing offset comes from the block's grandparent: the parent element is
			// passed in, and GetParentCurrentRecordPosition looks one more level up.
			var parentField = GetParentCurrentRecordPosition(block.Parent?.Element);
			if (field == null) {
				return parentField;
			}
			if (parentField.Position == 0)
				return field;
			return new Field
			{
				Position = parentField.Position - 1 + field.Position,
				Length = field.Length,
				Fraction = field.Fraction,
				Options = field.Options
			};
		}

		private IField GetParentCurrentRecordPosition (IBlock block)
		{
			if (block.Parent?.Element != null) {
				return GetCurrentRecordPosition (block.Parent.Element);
			}
			// At the top, an empty Field with Position 0 lets the child keep its own position.
			return new Field();
		}

		/// <summary>
		/// A new Field has every number at 0 and Options None, which callers read as no enclosing
		/// offset.
		/// </summary>
		private sealed class Field:IField
		{
			public Field ()
			{
				Options = FieldOptions.None;
			}
			public int Position { get; set; }
			public int Length { get; set; }
			public int Fraction { get; set; }
			public FieldOptions Options { get; set; }
		}
	}
}

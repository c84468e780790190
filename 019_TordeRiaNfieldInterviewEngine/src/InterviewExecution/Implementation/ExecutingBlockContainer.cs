/*
 * Keeps the per-interview run state of blocks, keyed by execution id, and uses it to turn a
 * block's place in the block tree into a runtime id string and a record field position. Both
 * public entry points switch on BlockType to a typed overload. Most overloads first ask for the
 * parent's value through GetParentRuntimeId or GetParentCurrentRecordPosition, which call back
 * into the dispatcher, so results are built from the top of the tree downward. List, repeat and
 * subroutine blocks read their current repetition, order or state from the executing blocks held
 * here. The class is registered as an extension of ExecutionContext, so each context gets its own
 * container.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.ServiceModel;

   using TordeRia;
   using TordeRia.DependencyInjection;
   using TordeRia.Nfield.InterviewEngine.QuickCode;

   /// <summary>
   /// Registered as one of possibly several ExecutionContext extensions; the context attaches it
   /// when it is added to the context's extension collection.
   /// </summary>
   [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
   internal class ExecutingBlockContainer : IExecutingBlockContainer, IExtension<ExecutionContext>
   {
      #region Constants and Fields

      /// <summary>
      /// Maps a block's ExecutionId to its run state. Entries are only added, by GetExecutingBlock
      /// when creation is allowed; nothing in this class removes them.
      /// </summary>
      internal readonly IDictionary<long, IExecutingBlock> ExecutingBlocks = new Dictionary<long, IExecutingBlock>();

      #endregion

      #region Public Methods and Operators

      /// <summary>
      /// Creates and stores a new ExecutingBlock when the id is unknown, so this overload does not
      /// return null.
      /// </summary>
      public IExecutingBlock GetExecutingBlock(long id)
      {
         return this.GetExecutingBlock(id, true);
      }

      /// <summary>
      /// Returns null when the id is unknown and createIfNotFound is false; the private lookups
      /// below pass false so that asking for an id or position never creates state.
      /// </summary>
      public IExecutingBlock GetExecutingBlock(long id, bool createIfNotFound)
      {
         IExecutingBlock block;
         if (!this.ExecutingBlocks.TryGetValue(id, out block))
         {
            if (createIfNotFound)
            {
               block = new ExecutingBlock();
               this.ExecutingBlocks.Add(id, block);
            }
         }

         return block;
      }

      /// <summary>
      /// The id grows by recursion: a question with number 3 directly under a repeat block that has
      /// no parent and is in repetition 2 gives "R2" for the repeat and then "R2Q3" for the
      /// question. Block types with no case here get an empty id.
      /// </summary>
      public string GetRuntimeId(IBlock block)
      {
         Ensure.ArgumentNotNull(block, "block");

         switch (block.BlockType)
         {
            case BlockType.Call:
               return this.GetRuntimeId(block as ICallSubroutineBlock);
            case BlockType.Data:
               return this.GetRuntimeId(block as IFormItemBlock);
            case BlockType.If:
               return this.GetRuntimeId(block as IIfBlock);
            case BlockType.List:
               return this.GetRuntimeId(block as IListBlock);
            case BlockType.Question:
               return this.GetRuntimeId(block as IQuestionBlock);
            case BlockType.Repeat:
               return this.GetRuntimeId(block as IRepeatBlock);
            case BlockType.Response:
               return this.GetRuntimeId(block as IResponseBlock);
            case BlockType.Save:
               return this.GetRuntimeId(block as ISaveBlock);
            case BlockType.Button:
               return this.GetRuntimeId(block as IButtonBlock);
            case BlockType.Subroutine:
               return this.GetRuntimeId(block as ISubroutineBlock);
            case BlockType.CategoryListReference:
            case BlockType.CategoryReference:
               return this.GetRuntimeId(block as ICategoryListReferenceBlock);
            default:
               // Should not happen
               return string.Empty;
         }
      }

      /// <summary>
      /// Types without a case (If, List, Response, Button and others) take the enclosing block's
      /// position. A block with no parent gets a Field whose Position is 0, which callers read as
      /// "no offset".
      /// </summary>
      public IField GetCurrentRecordPosition(IBlock block)
      {
         Ensure.ArgumentNotNull(block, "block");

         switch (block.BlockType)
         {
            case BlockType.Call:
               return this.GetCurrentRecordPosition(block as ICallSubroutineBlock);
            case BlockType.Data:
               return this.GetCurrentRecordPosition(block as IFormItemBlock);
            case BlockType.Question:
               return this.GetCurrentRecordPosition(block as IQuestionBlock);
            case BlockType.Repeat:
               return this.GetCurrentRecordPosition(block as IRepeatBlock);
            case BlockType.Subroutine:
               return this.GetCurrentRecordPosition(block as ISubroutineBlock);
            default:
               return this.GetParentCurrentRecordPosition(block);
         }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Appends F and the item's index in its form, for example parent "Q5" and index 2 give
      /// "Q5F2".
      /// </summary>
      private string GetRuntimeId(IFormItemBlock block)
      {
         string parentId = this.GetParentRuntimeId(block);
         return string.Format(CultureInfo.InvariantCulture, "{0}F{1}", parentId, block.IndexInForm);
      }

      /// <summary>
      /// An If block adds no segment of its own, so blocks inside it get the same id they would get
      /// without it.
      /// </summary>
      private string GetRuntimeId(IIfBlock block)
      {
         return this.GetParentRuntimeId(block);
      }

      /// <summary>
      /// A list block has no parent-based id of its own; its executing block builds the id with
      /// this container. Unlike repeat and subroutine, a missing entry throws instead of yielding
      /// an empty id.
      /// </summary>
      private string GetRuntimeId(IListBlock block)
      {
         IExecutingBlock executingBlock = this.GetExecutingBlock(block.ExecutionId, false);
         if (executingBlock == null || !executingBlock.Active)
         {
            throw new InvalidOperationException("Cannot get id of inactive block");
         }

         return executingBlock.GetRuntimeId(this);
      }

      /// <summary>
      /// Appends Q and the question number to the parent id.
      /// </summary>
      private string GetRuntimeId(IQuestionBlock block)
      {
         string parentId = this.GetParentRuntimeId(block);
         return string.Format(CultureInfo.InvariantCulture, "{0}Q{1}", parentId, block.QuestionNumber);
      }

      /// <summary>
      /// When no run state exists yet, the whole id is empty, including the parent part; when the
      /// state exists but is inactive, it throws.
      /// </summary>
      private string GetRuntimeId(IRepeatBlock block)
      {
         string parentId = this.GetParentRuntimeId(block);
         IExecutingBlock executingBlock = this.GetExecutingBlock(block.ExecutionId, false);

         if (executingBlock == null)
         {
            return string.Empty;
         }

         if (!executingBlock.Active)
         {
            throw new InvalidOperationException("Cannot get id of inactive block");
         }

         return string.Format(CultureInfo.InvariantCulture, "{0}R{1}", parentId, executingBlock.CurrentRepetition);
      }

      /// <summary>
      /// The display code is trimmed before it is appended, so surrounding spaces in the code do
      /// not change the id.
      /// </summary>
      private string GetRuntimeId(IResponseBlock block)
      {
         string parentId = this.GetParentRuntimeId(block);

         // Propagate code & text change when editing a filter question
         return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", parentId, block.DisplayCode.Trim());
      }

      /// <summary>
      /// A save block therefore has the same id as its source block.
      /// </summary>
      private string GetRuntimeId(ISaveBlock block)
      {
         // When entering a save do not include it in the id, since there is no corresponding exit
         return this.GetRuntimeId(block.Source);
      }

      /// <summary>
      /// Unlike the response id, the button value is appended without trimming.
      /// </summary>
      private string GetRuntimeId(IButtonBlock block)
      {
         string parentId = this.GetParentRuntimeId(block);

         // Propagate code & text change when editing a filter question
         return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", parentId, block.Value);
      }

      /// <summary>
      /// The prefix comes from the executing block's own GetRuntimeId rather than from the block's
      /// parent, followed by S and the current order. No run state gives an empty id; inactive
      /// state throws.
      /// </summary>
      private string GetRuntimeId(ISubroutineBlock block)
      {
         IExecutingBlock executingBlock = this.GetExecutingBlock(block.ExecutionId, false);
         if (executingBlock == null)
         {
            return string.Empty;
         }

         if (!executingBlock.Active)
         {
            throw new InvalidOperationException("Cannot get id of inactive block");
         }

         return string.Format(
            CultureInfo.InvariantCulture, "{0}S{1}", executingBlock.GetRuntimeId(this), executingBlock.CurrentOrder);
      }

      private string GetRuntimeId(ICallSubroutineBlock block)
      {
         return this.GetParentRuntimeId(block);
      }

      private string GetRuntimeId(ICategoryListReferenceBlock block)
      {
         return this.GetParentRuntimeId(block);
      }

      /// <summary>
      /// A block at the top of the tree, or one whose parent has no element, contributes an empty
      /// prefix.
      /// </summary>
      private string GetParentRuntimeId(IBlock block)
      {
         if (block.Parent != null && block.Parent.Element != null)
         {
            return this.GetRuntimeId(block.Parent.Element);
         }

         return string.Empty;
      }

      /// <summary>
      /// A parent position of 0 means no enclosing offset, so the block's own field is returned as
      /// is. Otherwise the positions are 1-based: a parent at 11 and a field at 5 give 11 - 1 + 5 =
      /// 15. Only Position is set on the new field.
      /// </summary>
      private IField GetCurrentRecordPosition(ICallSubroutineBlock block)
      {
         Ensure.ArgumentNotNull(block, "block");

         IField parentField = this.GetParentCurrentRecordPosition(block);
         if (parentField.Position == 0)
         {
            return block.Field;
         }

         return new Field { Position = parentField.Position - 1 + block.Field.Position };
      }

      /// <summary>
      /// Same offset rule as for a call block, for example parent 21 and item field 4 give 24.
      /// Length, fraction and options are copied from the item's field.
      /// </summary>
      private IField GetCurrentRecordPosition(IFormItemBlock block)
      {
         Ensure.ArgumentNotNull(block, "block");

         IField parentField = this.GetParentCurrentRecordPosition(block);
         if (parentField.Position == 0)
         {
            return block.ItemDefinition.Field;
         }

         return new Field
         {
            Position = parentField.Position - 1 + block.ItemDefinition.Field.Position, 
            Length = block.ItemDefinition.Field.Length, 
            Fraction = block.ItemDefinition.Field.Fraction, 
            Options = block.ItemDefinition.Field.Options
         };
      }

      /// <summary>
      /// A question without a field returns the parent's position unchanged. This check comes
      /// before the parent-position test, so it applies whatever the parent offset is.
      /// </summary>
      private IField GetCurrentRecordPosition(IQuestionBlock block)
      {
         Ensure.ArgumentNotNull(block, "block");

         IField parentField = this.GetParentCurrentRecordPosition(block);
         if (block.Field == null)
         {
            // Html question
            return parentField;
         }

         if (parentField.Position == 0)
         {
            return block.Field;
         }

         return new Field
         {
            Position = parentField.Position - 1 + block.Field.Position, 
            Length = block.Field.Length, 
            Fraction = block.Field.Fraction, 
            Options = block.Field.Options
         };
      }

      /// <summary>
      /// Each repetition gets an equal slice of the repeat field, computed with integer division.
      /// Example: field at 20 with length 30 and count 3 gives slices of 10; with no parent offset,
      /// repetition 2 starts at 20 + 10 = 30; with a parent at 101, it starts at 20 + 100 + 10 =
      /// 130. The run state must exist and be active.
      /// </summary>
      private IField GetCurrentRecordPosition(IRepeatBlock block)
      {
         IExecutingBlock executingBlock = this.GetExecutingBlock(block.ExecutionId, false);
         if (executingBlock == null || !executingBlock.Active)
         {
            throw new InvalidOperationException("Cannot get record position of inactive block");
         }

         int itemLength = block.Field.Length / block.Count;
         int position = block.Field.Position;

         IField parentField = this.GetParentCurrentRecordPosition(block);
         if (parentField.Position > 0)
         {
            position += parentField.Position - 1;
         }

         position += (executingBlock.CurrentRepetition - 1) * itemLength;

         return new Field { Position = position };
      }

      /// <summary>
      /// With no executing blocks at all it returns a zero position. Otherwise it uses the creating
      /// overload, so a missing entry is added before its Active flag is checked. The position
      /// itself comes from the executing block.
      /// </summary>
      private IField GetCurrentRecordPosition(ISubroutineBlock block)
      {
         Ensure.ArgumentNotNull(block, "block");

         if (this.ExecutingBlocks.Count == 0)
         {
            return new Field();
         }

         IExecutingBlock executingBlock = this.GetExecutingBlock(block.ExecutionId);
         if (!executingBlock.Active)
         {
            throw new InvalidOperationException("Cannot get record position of inactive block");
         }

         return new Field { Position = executingBlock.GetRecordPosition(this) };
      }

      /// <summary>
      /// The default Field has Position 0, the value the callers test to decide whether to add an
      /// offset.
      /// </summary>
      private IField GetParentCurrentRecordPosition(IBlock block)
      {
         if (block.Parent != null && block.Parent.Element != null)
         {
            return this.GetCurrentRecordPosition(block.Parent.Element);
         }

         return new Field();
      }

      /// <summary>
      /// Only checks the owner; the container keeps no reference to the context.
      /// </summary>
      public void Attach(ExecutionContext owner)
      {
         Ensure.ArgumentNotNull(owner, "owner");
      }

      /// <summary>
      /// Nothing is released on detach; the stored executing blocks remain in the dictionary.
      /// </summary>
      public void Detach(ExecutionContext owner)
      {
         Unused.Parameter(owner);
      }

      #endregion

      /// <summary>
      /// Mutable IField used for computed positions. A new instance has Position, Length and
      /// Fraction at 0 and Options set to None.
      /// </summary>
      private class Field : IField
      {
         public Field()
         {
            this.Options = FieldOptions.None;
         }

         public int Position { get; set; }

         public int Length { get; set; }

         public int Fraction { get; set; }

         public FieldOptions Options { get; set; }
      }
   }
}

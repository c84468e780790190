using System.Collections.Generic;
using System.Globalization;
using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Block containing input items for fields containing answers or categories
    /// </summary>
    [BlockDefinition(BlockType.Question)]
    internal class QuestionBlock : InputItemConstraintContainerBase, IQuestionBlock
    {
        private readonly IArgumentFactory _argumentFactory;
        private QuestionnaireItemOptions _options;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockFactory"></param>
        /// <param name="argumentFactory"></param>
        public QuestionBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        /// <summary> The BlockType for this block</summary>
        public override BlockType BlockType
        {
            get { return BlockType.Question; }
        }

        /// <summary>
        /// Returns the options for the QuestionBlock
        /// </summary>
        public QuestionnaireItemOptions Options
        {
            get { return _options; }
        }

        /// <summary>
        /// The type of the question, control, language... etc
        /// </summary>
        public QuickCodeQuestionType QuestionType { get; private set; }

        /// <summary>
        /// Question number of a control question
        /// </summary>
        public int QuestionNumber { get; private set; }

        /// <summary>
        /// Gets the container to put the answers into
        /// </summary>
        public IField Field { get; private set; }

        /// <summary> Order of the categories - 0/Default, 1/Rotated or 2/Randomized</summary>
        public Order CategoryOrder
        {
            get
            {
                // Randomize wins when both randomize and rotate flags are set.
                if ((Options & QuestionnaireItemOptions.RandomizeOrder) != 0)
                {
                    return Order.Randomized;
                }

                if ((Options & QuestionnaireItemOptions.RotateOrder) != 0)
                {
                    return Order.Rotated;
                }

                return Order.None;
            }
        }

        /// <summary>
        /// Whether a Obdetec Dummy question is to be emitted (questionnaire control question)
        /// </summary>
        public bool IsDummy { get; private set; }

        /// <summary>
        /// Gets the block content from the stream
        /// </summary>
        /// <param name="reader">A IStremReader</param>
        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader,"reader");
            QuestionNumber = reader.ReadInt32();
            // The type decides whether options and field data follow in the stream.
            QuestionType = (QuickCodeQuestionType)reader.ReadInt16();

            // Language questions carry no options or field, so Options stays zero and Field stays
            // null.
            if (QuestionType != QuickCodeQuestionType.Language)
            {
                _options = (QuestionnaireItemOptions)reader.ReadInt64();
                // The four field values are read in this fixed order: position, length, fraction,
                // options.
                Field = new Field
                {
                    Position = reader.ReadInt32(),
                    Length = reader.ReadInt32(),
                    Fraction = reader.ReadInt32(),
                    Options = (FieldOptions)reader.ReadInt32(),
                };
            }

            ReadInnerBlocks(reader);
            // Registers only after the inner blocks are read, so the question is complete; with no
            // owning language-item block it is not registered.
            RegisterWithHoldingBlock();
        }

        /// <summary>
        /// Registers the question with its parent container (language, page etc)
        /// </summary>
        private void RegisterWithHoldingBlock()
        {
            var parent = FindTypedParent<ILanguageItemOwnerBlock>();
            if (parent == null)
            {
                return;
            }

            parent.AddQuestion(this);
        }

        /// <summary>
        /// Moves If blocks so that they contain the question; they are inserted as prior sibling to the Question block.
        /// Save blocks are moved to after the question block instead as they have to be added to form items that 
        /// are inserted at the time of evaluation.
        /// </summary>
        public override void RearrangeBlocks()
        {
            // Order matters: If and Dummy are handled first so IsDummy is set before the save and
            // response extraction checks it.
            ExtractIfAndDummy(this.FirstChild);
            ExtractSaveBlocks(this.FirstChild, this);
            ExtractCategoryChildrenBlocks(this.FirstChild);
            // Runs after response contents are extracted, so the category list reference ends up
            // last among the remaining children.
            MakeCategoryListReferenceLastChild(this.FirstChild);
            ExtractFormItemSaveBlocks(this.FirstChild);

            // Base rearrangement runs once this question's children are in their final places.
            base.RearrangeBlocks();
        }

        /// <summary>
        /// Move 'Save' blocks inside items to be stored after the question as the items need to be 
        /// duplicates of the items. With the 'Save' blocks inside item and after the save the item has been 
        /// duplicated
        /// </summary>
        /// <param name="block">First child that must be place before</param>
        private void ExtractFormItemSaveBlocks(IDocumentElement<IBlock> block)
        {
            // Save blocks from successive form items are chained after the question, keeping their
            // original order.
            IDocumentElement<IBlock> insertAfter = this;
            while (block != null)
            {
                IDocumentElement<IBlock> nextSibling = block.NextSibling;

                //Only looking for FormItems
                var formItemBlock = block as IFormItemBlock;
                if (formItemBlock != null)
                {
                    // Only direct children of a form item are searched, not deeper levels.
                    insertAfter = ExtractSaveBlocks(block.FirstChild, insertAfter);
                }

                block = nextSibling;
            }
        }

        /// <summary>
        /// Find extractable If and Dummy blocks 
        /// </summary>
        /// <param name="block">First child block in a down-leveled tree, where an up-level node can 
        /// be passed as reference to set some meta-data etc.</param>
        private void ExtractIfAndDummy(IDocumentElement<IBlock> block)
        {
            while (block != null)
            {
                // The next sibling is captured first because the current block may be moved out of
                // this list.
                IDocumentElement<IBlock> nextSibling = block.NextSibling;

                // remove 'if' blocks and place as siblings
                if (block is IIfBlock)
                {
                    // The If block takes this question's place in the parent and the question
                    // becomes its last child, so the condition wraps it.
                    RemoveChild(block);
                    Parent.InsertChildBefore(block, this);
                    Parent.RemoveChild(this);
                    block.AppendChild(this);
                }

                // a dummy block child marks this as a dummy question
                if (block is IDummyBlock)
                {
                    // Set while scanning, so a Dummy after an If still marks the question.
                    IsDummy = true;
                }

                block = nextSibling;
            }
        }

        /// <summary>
        /// Finds any 'save' block among the given block and its siblings, extracts it and inserts it back AFTER the given insertion point
        /// </summary>
        /// <param name="block">The first block to search</param>
        /// <param name="insertAfter"></param>
        /// <returns>a reference to the node this should be inserted after</returns>
        private IDocumentElement<IBlock> ExtractSaveBlocks(IDocumentElement<IBlock> block, IDocumentElement<IBlock> insertAfter)
        {
            IDocumentElement<IBlock> insertionPoint = insertAfter;

            while (block != null)
            {
                IDocumentElement<IBlock> nextSibling = block.NextSibling;

                var saveBlock = block as ISaveBlock;
                if (saveBlock != null)
                {
                    // Each save block is always removed; in a dummy question it is dropped and not
                    // reinserted.
                    block.Parent.RemoveChild(block);

                    // the 'save' blocks must be as siblings to the question otherwise they will not be evaluated
                    if (!IsDummy)
                    {
                        // Each save block goes right after the previous one, so several save
                        // blocks found in one call keep their order; the returned point is the
                        // last one inserted.
                        insertionPoint.Parent.InsertChildAfter(block, insertionPoint);
                        insertionPoint = block;
                    }
                }

                block = nextSibling;
            }

            return insertionPoint;
        }

        /// <summary>
        /// Extracts any block contained in a response and adds it to a new (synthetic) IfBlock
        /// </summary>
        /// <param name="block">a block to search for response blocks</param>
        private void ExtractCategoryChildrenBlocks(IDocumentElement<IBlock> block)
        {
            // Represents where to insert the next synthetic IfBlock
            IDocumentElement<IBlock> insertAfter = this;

            while (block != null)
            {
                IDocumentElement<IBlock> nextSibling = block.NextSibling;

                var responseBlock = block as IResponseBlock;
                if (responseBlock != null)
                {
                    // Lazy sequence: the response's children are only removed when CreateIfBlock
                    // enumerates it.
                    IEnumerable<IBlock> conditionalContent = GetConditionalChildren(responseBlock.FirstChild);
                    // Each new If block goes after the previous one, keeping the responses' order.
                    insertAfter = CreateIfBlock(responseBlock.DisplayCode, conditionalContent, insertAfter);
                }
                block = nextSibling;
            }
        }

        /// <summary>
        /// Gets all conditional children of the specified response block, removing them from the response
        /// while making sure that the text is not removed
        /// </summary>
        /// <param name="block">Response block</param>
        /// <returns>ICategoryBlocks</returns>
        private IEnumerable<IBlock> GetConditionalChildren(IDocumentElement<IBlock> block)
        {
            while (block != null)
            {
                IDocumentElement<IBlock> nextSibling = block.NextSibling;

                // Text blocks stay in the response so its displayed text is kept.
                if (block.Element.BlockType == BlockType.Text)
                {
                    // skips any textblock, i.e. the question text
                }
                else
                {
                    block.Parent.RemoveChild(block);

                    // in case this question is a control question we remove any content
                    if (!IsDummy)
                    {
                        // Removed children are still dropped for a dummy question but not
                        // returned, so no If block is made for them.
                        yield return block.Element;
                    }
                }
            
                block = nextSibling;
            }
        }

        /// <summary>
        /// Creates an if block with blocks before and after the question block
        /// </summary>
        /// <param name="displayCode">A value determining what the response should be for the blocks to be used, i.e. value equals "response.displayCode"</param>
        /// <param name="blocks">Blocks that should be decorated in an if, the response decoration</param>
        /// <param name="blockToInsertAfter">Position where the condition should be inserted</param>
        /// <returns>The new IfBlock block</returns>
        private IDocumentElement<IBlock> CreateIfBlock(string displayCode, IEnumerable<IBlock> blocks, IDocumentElement<IBlock> blockToInsertAfter)
        {
            // The condition is the code command, then the display code, then the question number.
            var expressionArgument = new ExpressionArgument(_argumentFactory);
            var command = new CommandArgument { ExpressionOperator = ExpressionOperator.Code };
            expressionArgument.AddArgument(command);
            // The display code must parse as an invariant integer, e.g. "12" gives 12; a
            // non-numeric code throws.
            var codeArgument = new IntegerArgument
            {
                Value = int.Parse(displayCode, CultureInfo.InvariantCulture)
            };
            expressionArgument.AddArgument(codeArgument);

            var qNumArgument = new QuestionNumberArgument
            {
                QuestionNumber = QuestionNumber
            };
            expressionArgument.AddArgument(qNumArgument);

            var newIfblock = new IfBlock(Document, this.BlockFactory, _argumentFactory);
            newIfblock.ExpressionArgument = expressionArgument;

            // Appending each block is what drains it from the response, via the lazy sequence.
            foreach (var block in blocks)
            {
                ((DocumentNodeBase<IBlock>)newIfblock).AppendChild(block);
            }

            // check if anything will be added to set as sibling
            if (((DocumentNodeBase<IBlock>)newIfblock).FirstChild == null)
            {
                // A response with nothing but text gets no If block, and the insertion point stays
                // where it was.
                return blockToInsertAfter;
            }

            // Placed in the question's parent, as a sibling after the previous insertion point.
            Parent.InsertChildAfter(newIfblock, blockToInsertAfter);
            return newIfblock;
        }

        /// <summary>
        /// Moves the category list blocks to last in this question block.  This is needed for InstantCode as 
        /// categories needs to be loaded before the category list can be evaluated. Only top-level blocks 
        /// have to be moved because compound blocks are already loaded in the same order
        /// </summary>
        /// <param name="block">Block to check</param>
        private void MakeCategoryListReferenceLastChild(IDocumentElement<IBlock> block)
        {
            while (block != null)
            {
                IDocumentElement<IBlock> nextSibling = block.NextSibling;

                if (block.Element.BlockType == BlockType.CategoryListReference)
                {
                    RemoveChild(block);
                    // Only the first category list reference is moved; the loop stops after it.
                    AppendChild(block);
                    // If this what we found - we are done
                    block = null;
                }
                else
                {
                    block = nextSibling;
                }
            }
        }


        /// <summary> If there is white space in the block.</summary>
        protected override bool IsWhitespaceOnly
        {
            get { return true; }
        }

        /// <summary>
        /// A reference to the containing control block.
        /// </summary>
        public virtual IControlBlock Control { get; set; }
    }
}

/*
 * Reads a question block from the binary questionnaire stream and then reshapes the block tree
 * around it, so that logic attached to the question ends up in the parent as separate blocks.
 * Reading takes the question number and type and, except for Language questions, the options and
 * field layout, then registers the question with the nearest ILanguageItemOwnerBlock ancestor.
 * RearrangeBlocks runs a fixed sequence of passes over the children: hoisting If blocks above the
 * question, recording Id, dummy and use-buttons settings, turning each category's logic into an If
 * on that category's code, moving save blocks out, and building the category lookup tables that
 * FindCategory and UsedLists read. Later passes depend on IsDummy and QuestionNumber as settled by
 * the first pass, so the call order matters.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using TordeRia.Nfield.InterviewEngine.Extensions;
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Question)]
    internal class QuestionBlock : InputItemConstraintContainerBase, IQuestionBlock, IControlBlockHolder
    {
        /// <summary>
        /// Category blocks keyed by response code, filled by BuildCategoryLookupCache; a later
        /// block with the same code replaces an earlier one.
        /// </summary>
        private readonly Dictionary<int, ResponseBlock> _responseBlocks = new Dictionary<int, ResponseBlock>();
        /// <summary>
        /// Category blocks keyed by Id; Dictionary.Add throws on a second block with the same Id,
        /// so category Ids within one question must be unique.
        /// </summary>
        private readonly Dictionary<string, ResponseBlock> _responseIdToResponseBlockMapping = new Dictionary<string, ResponseBlock>();
        /// <summary>
        /// Category list references in child order, exposed through UsedLists.
        /// </summary>
        private readonly List<ICategoryListReferenceBlock> _listBlocks = new List<ICategoryListReferenceBlock>();
        /// <summary>
        /// Keeps its default for Language questions because the stream carries no options for them;
        /// HandleFormWithTable and HandleProperties may change it during rearrangement.
        /// </summary>
        private QuestionnaireItemOptions _options;

        public override BlockType BlockType => BlockType.Question;

        public QuestionnaireItemOptions Options => _options;

        public QuickCodeQuestionType QuestionType { get; private set; }

        public int QuestionNumber { get; private set; }

        public string QuestionVariable { get; set; }

        public string Id { get; private set; }

        public IField Field { get; private set; }

        public IMultiBlock MultiBlock { get; set; }

        public IUseButtonsBlock UseButtonsBlock { get; set; }

        /// <summary>
        /// Flags are tested in a fixed precedence and the first match wins: options holding both
        /// RandomizeOrder and SortOrder give Sorted, and RotateOrder alone gives Rotated.
        /// </summary>
        public Order DisplayOrder
        {
            get
            {
                if (Options.HasFlag(QuestionnaireItemOptions.SortOrder))
                {
                    return Order.Sorted;
                }

                if (Options.HasFlag(QuestionnaireItemOptions.RandomizeOrder))
                {
                    return Order.Randomized;
                }

                if (Options.HasFlag(QuestionnaireItemOptions.RotateOrder))
                {
                    return Order.Rotated;
                }

                if (Options.HasFlag(QuestionnaireItemOptions.DisplayInOrder))
                {
                    return Order.Ordered;
                }

                return Order.None;
            }
        }
        
        /// <summary>
        /// Set when a dummy block is a child; afterwards moved save blocks (except quota ones) and
        /// category logic are dropped instead of being re-inserted.
        /// </summary>
        public bool IsDummy { get; private set; }

        /// <summary>
        /// Expected layout after the header: a 32-bit question number, a 16-bit type and, for types
        /// other than Language, a 64-bit options value and four 32-bit field values (position,
        /// length, fraction, options), followed by the inner blocks.
        /// </summary>
        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            QuestionNumber = reader.ReadInt32();

            QuestionType = (QuickCodeQuestionType) reader.ReadInt16();

            // Language questions does not have options nor a field
            if (QuestionType != QuickCodeQuestionType.Language)
            {
                _options = (QuestionnaireItemOptions) reader.ReadInt64();

                // Field stays null for Language questions.
                Field = new Field
                {
                    Position = reader.ReadInt32(),
                    Length = reader.ReadInt32(),
                    Fraction = reader.ReadInt32(),
                    Options = (FieldOptions)reader.ReadInt32()
                };
            }
            ReadInnerBlocks(reader, blockFactory, argumentFactory);

            RegisterWithHoldingBlock();
        }

        private void RegisterWithHoldingBlock()
        {
            // A question with no ILanguageItemOwnerBlock ancestor is left unregistered.
            var languageOwner = this.FindTypedParent<ILanguageItemOwnerBlock>();
            if (languageOwner == null)
            {
                return;
            }

            languageOwner.AddQuestion(this);
        }

        /// <summary>
        /// ExtractIfAndSetProperties must run first, since it sets IsDummy, Id and, for Language
        /// questions, the final QuestionNumber that the later passes read. Category Ifs are
        /// inserted after the question first; direct save blocks then go directly after the
        /// question, and form-item save blocks again directly after the question. The parent
        /// therefore ends up as question, form-item saves, direct saves, then one If per category
        /// with logic. When an If was hoisted, Parent is that If, so all extracted blocks stay
        /// under its condition. The lookup cache is built only after all moves.
        /// </summary>
        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            ExtractIfAndSetProperties(FirstChild);
            ExtractCategoryChildrenBlocks(FirstChild, blockFactory);
            ExtractSaveBlocks(FirstChild, this);
            MakeCategoryListReferenceLastChild(FirstChild);
            ExtractFormItemSaveBlocks(FirstChild);
            CopyButtonBlocksIntoLanguageQuestions();
            CopyUseButtonBlocksIntoLanguageQuestions();
            BuildCategoryLookupCache(FirstChild);
            HandleFormWithTable();
            HandleProperties();
            base.RearrangeBlocks(blockFactory, argumentFactory);
        }

        /// <summary>
        /// A Language question gets clones of the button blocks of the question with the same
        /// number under the nearest INewBlock ancestor; because QuestionNumber may have been
        /// replaced through the Id mapping, that is the referenced question.
        /// </summary>
        private void CopyButtonBlocksIntoLanguageQuestions()
        {
            if (QuestionType != QuickCodeQuestionType.Language)
            {
                return;
            }

            var ft = this.FindTypedParent<INewBlock>();
            var q = ft.FindQuestion(QuestionNumber);
            var buttons = FindTypedChildren<IButtonBlock>(q);
            // Enumerable.Reverse reads the whole lazy sequence before the first clone is inserted;
            // if InsertChild places each clone first, walking backwards leaves the clones in the
            // source question's order.
            foreach (var button in buttons.Reverse())
            {
                InsertChild(button.CreateCloneForLanguage());
            }
        }

        /// <summary>
        /// Same as the button copy, for use-buttons blocks.
        /// </summary>
        private void CopyUseButtonBlocksIntoLanguageQuestions()
        {
            if (QuestionType != QuickCodeQuestionType.Language)
            {
                return;
            }

            var ft = this.FindTypedParent<INewBlock>();
            var q = ft.FindQuestion(QuestionNumber);
            var usebuttons = FindTypedChildren<IUseButtonsBlock>(q);
            foreach (var button in usebuttons.Reverse())
            {
                InsertChild(button.CreateCloneForLanguage());
            }
        }

        /// <summary>
        /// Lazily yields the direct children of container that are of type T, in sibling order;
        /// grandchildren are not visited, and each enumeration walks the children again.
        /// </summary>
        private static IEnumerable<T> FindTypedChildren<T>(IDocumentElement<IBlock> container) where T : class, IStructuredDocumentElement
        {
            var block = container.FirstChild;
            while (block != null)
            {
                var ft = block as T;
                if (ft != null)
                {
                    yield return ft;
                }

                block = block.NextSibling;
            }
        }

        /// <summary>
        /// Moves the save blocks inside each direct form-item child out next to the question,
        /// passing the last inserted block along so saves from later form items follow those of
        /// earlier ones.
        /// </summary>
        private void ExtractFormItemSaveBlocks(IDocumentElement<IBlock> block)
        {
            var insertAfter = (IDocumentElement<IBlock>)this;
            while (block != null)
            {
                // Taken before any move, so the walk does not follow the links of a relocated
                // block.
                var next = block.NextSibling;

                var formItemBlock = block as IFormItemBlock;
                if (formItemBlock != null)
                {
                    insertAfter = ExtractSaveBlocks(formItemBlock.FirstChild, insertAfter);
                }

                block = next;
            }
        }

        /// <summary>
        /// Extracts If blocks that are direct children of this question and set the question's properties from the Id block
        /// </summary>
        /// <param name="block">the block to start from</param>
        private void ExtractIfAndSetProperties(IDocumentElement<IBlock> block)
        {
            while (block != null)
            {
                var next = block.NextSibling;
                
                var ifBlock = block as IIfBlock;
                if (ifBlock != null)
                {
                    // Extract the condition from the block into "if..then" block and appended the question to the block
                    // since QuickCode allows: if...question, but DataMap does not.
                    RemoveChild(block);
                    Parent.InsertChildBefore(block, this);
                    // After the move the question sits inside the If, so Parent now refers to that
                    // If; a second If child is then placed inside the first and wraps the question
                    // again, nesting the conditions in child order.
                    Parent.RemoveChild(this);
                    block.AppendChild(this);
                }

                var idBlock = block as IIdBlock;
                if (idBlock != null)
                {
                    Id = idBlock.Id;

                    var q = (IQuestionnaire) block.Document;

                    // Text questions (language) look up the question Id -> Question Number mapping if there is one
                    // Other question types update (override) the existing mapping
                    if (QuestionType != QuickCodeQuestionType.Language)
                    {
                       // A later non-Language question with the same Id overwrites the entry.
                       q.QuestionIdToQuestionNumberMapping[Id] = QuestionNumber;
                    }
                    else
                    {
                        // If no entry exists yet for this Id, the Language question keeps the
                        // number it was read with.
                        var questionFound = q.QuestionIdToQuestionNumberMapping.TryGetValue(Id, out var refQuestionNumber);
                        if (questionFound)
                        {
                            // Update question number to reference question number
                            QuestionNumber = refQuestionNumber;
                        }
                    }
                }

                if (block is IDummyBlock)
                {
                    IsDummy = true;
                }

                var useButtonsBlock = block as IUseButtonsBlock;
                if (useButtonsBlock != null)
                {
                    // A later use-buttons child replaces an earlier one.
                    UseButtonsBlock = useButtonsBlock;
                }

                block = next;
            }
        }

        /// <summary>
        /// Moves every save block among block and its following siblings into the parent of
        /// insertAfter, keeping their relative order, and returns the last block inserted (or
        /// insertAfter when none were) so that callers can chain further inserts.
        /// </summary>
        private IDocumentElement<IBlock> ExtractSaveBlocks(IDocumentElement<IBlock> block, IDocumentElement<IBlock> insertAfter)
        {
            var lastInserted = insertAfter;
            while (block != null)
            {
                var next = block.NextSibling;

                var saveBlock = block as ISaveBlock;
                if (saveBlock != null)
                {
                    // If block is a quota block - move it even though it is a dummy question
                    saveBlock.Parent.RemoveChild(block);
                    // For a dummy question a non-quota save block has already been removed and is
                    // not re-inserted, so it is dropped.
                    if (!IsDummy || block.Element.BlockType == BlockType.Quota)
                    {
                        // Each save block goes directly after the one inserted before it, so
                        // several save blocks from one container keep their order.
                        lastInserted.Parent.InsertChildAfter(saveBlock, lastInserted);
                        lastInserted = saveBlock;
                    }
                }

                block = next;
            }

            return lastInserted;
        }

        /// <summary>
        /// Extracts Child Category blocks (that are not rotated/scale children)
        /// </summary>
        /// <param name="block">First child block</param>
        /// <param name="blockFactory">Block Factory</param>
        private void ExtractCategoryChildrenBlocks(IDocumentElement<IBlock> block, IBlockFactory blockFactory)
        {
            Ensure.ArgumentNotNull(blockFactory, "blockFactory");
            IDocumentElement<IBlock> lastBlockCreated = this;
            while (block != null)
            {
                var next = block.NextSibling;

                // response blocks
                var responseBlock = block as IResponseBlock;
                if (responseBlock != null)
                {
                    // Find inner non-ignorable block except Text and Id blocks which are not actual
                    // code blocks but ignorable properties
                    var conditionBlocks = GetConditionalChildren(responseBlock.FirstChild);

                    // Each If goes after the one created for the previous category, so the Ifs
                    // follow category order; a category without logic creates nothing, and the
                    // chain continues from the last real If.
                    lastBlockCreated = CreateIfBlock(responseBlock.ResponseCode, conditionBlocks, lastBlockCreated);
                }

                block = next;
            }
        }

        /// <summary>
        /// Lazy: a block leaves its category only when the sequence reaches it, so the caller must
        /// enumerate to the end, as CreateIfBlock's foreach does. Outside DataMap generation every
        /// block except Text and Id is taken; during it only non-NullBlock flow-control and Put
        /// blocks are. Example during DataMap generation: a category holding Text, Goto and Put
        /// loses Goto (yielded) and Put (discarded), and keeps Text. Every block taken from a dummy
        /// question is discarded.
        /// </summary>
        private IEnumerable<IBlock> GetConditionalChildren(IDocumentElement<IBlock> block)
        {
            while (block != null)
            {
                var next = block.NextSibling;

                var blockType = block.Element.BlockType;

                bool IsFlowControl() => blockType.IsOneOf(BlockType.Goto, BlockType.CallSubroutine, BlockType.End, BlockType.EndUsable, BlockType.EndWithReason, BlockType.Stratification, BlockType.Back);

                bool IsPut() => blockType.IsOneOf(BlockType.Put);

                // Text and ID blocks are ignorable
                if (!blockType.IsOneOf(BlockType.Text, BlockType.Id))
                {
                    // When generating the DataMap only flow control and put blocks are taken from the category
                    if (!IsGeneratingDataMap || ((IsFlowControl() || IsPut()) && !(block is NullBlock)))
                    {
                        block.Parent.RemoveChild(block);

                        // no need to move blocks if question is dummy; put blocks are left out of the DataMap
                        if (!IsDummy)
                        {
                            if (!IsGeneratingDataMap || !IsPut())
                            {
                                yield return block.Element;
                            }
                        }
                    }
                }

                block = next;
            }

        }

        /// <summary>
        /// Operands come before the operator: for question 12 and response code 3, the condition
        /// holds question number 12, integer 3, then the Code operator.
        /// </summary>
        private IDocumentElement<IBlock> CreateIfBlock(int responseCode, IEnumerable<IBlock> blocks, IDocumentElement<IBlock> blockToInsertAfter)
        {
            var expression = new ExpressionArgument();
            var questionArgument = new QuestionNumberArgument { QuestionNumber = QuestionNumber };
            expression.AddArgument(questionArgument);
            var valueArgument = new IntegerArgument { Value = responseCode };
            expression.AddArgument(valueArgument);
            var commandArgument = new CommandArgument { ExpressionOperator = ExpressionOperator.Code };
            expression.AddArgument(commandArgument);

            var ifBlock = new IfBlock { Condition = expression, Document = Document };
            foreach (var block in blocks)
            {
                ifBlock.AppendChild(block);
            }

            if (ifBlock.FirstChild == null)
            {
                // no need to put if block in the document (optimization) because then the if block is empty
                return blockToInsertAfter;
            }

            // insert the if block after the previous block
            Parent.InsertChildAfter(ifBlock, blockToInsertAfter);
            return ifBlock;
        }

        /// <summary>
        /// Moves only the first CategoryListReference child to the end and stops; stopping also
        /// keeps the walk from meeting the moved block again at the end.
        /// </summary>
        private void MakeCategoryListReferenceLastChild(IDocumentElement<IBlock> block)
        {
            while (block != null)
            {
                var next = block.NextSibling;

                if (block.Element.BlockType == BlockType.CategoryListReference)
                {
                    RemoveChild(block);
                    AppendChild(block);
                    block = null;
                }
                else
                {
                    block = next;
                }
            }

        }

        /// <summary>
        /// Running it again over the same children adds the Ids a second time and throws on the
        /// first duplicate.
        /// </summary>
        internal void BuildCategoryLookupCache(IDocumentElement<IBlock> block)
        {
            while (block != null)
            {
                var next = block.NextSibling;

                // Uses the concrete ResponseBlock type, so other IResponseBlock implementations
                // are not cached.
                var responseBlock = block.Element as ResponseBlock;
                if (responseBlock != null)
                {
                    _responseBlocks[responseBlock.ResponseCode] = responseBlock;
                    if (responseBlock.Id != null)
                    {
                        _responseIdToResponseBlockMapping.Add(responseBlock.Id, responseBlock);
                    }
                }
                else
                {
                    var listBlock = block.Element as ICategoryListReferenceBlock;
                    if (listBlock != null)
                    {
                        _listBlocks.Add(listBlock);
                    }
                }

                block = next;
            }

        }
        
        private void HandleFormWithTable()
        {
            // If a form is a table all the child formitems need to be of the same type and have the same length,
            // so remove the table option if those conditions are not true
            if (IsGeneratingDataMap && QuestionType == QuickCodeQuestionType.Form && Options.HasFlag(QuestionnaireItemOptions.Table))
            {
                var formItems = FindTypedChildren<IFormItemBlock>(this);

                // For form items of one type with lengths 2, 2 and 3, the third differs from the
                // first, so Table is cleared; a single form item always keeps Table.
                if (formItems.Any())
                {
                    var itemType = formItems.First().QuestionType;
                    var fieldLength = formItems.First().Field.Length;

                    // find if there is a formitem which does not have the same type and length as the first item
                    if (formItems.Skip(1).Any(f => f.QuestionType != itemType || f.Field.Length != fieldLength))
                    {
                        // turn off table option in the Datamap
                        _options &= ~QuestionnaireItemOptions.Table;
                    }
                }
            }
        }

        /// <summary>
        /// During DataMap generation, any direct IPropertiesBlock child adds HasProperties; this
        /// method only adds the flag and never clears it.
        /// </summary>
        private void HandleProperties()
        {
            if (IsGeneratingDataMap)
            {
                var allowed = FindTypedChildren<IPropertiesBlock>(this);
                if (allowed.Any())
                {
                    _options = _options | QuestionnaireItemOptions.HasProperties;
                }
            }
        }

        /// <summary>
        /// Returns null when no category has that code.
        /// </summary>
        public IResponseBlock FindCategory(int categoryReference)
        {
            _responseBlocks.TryGetValue(categoryReference, out var block);
            return block;
        }

        /// <summary>
        /// SearchValue must hold a boxed int for Code and a string for Id, otherwise the cast
        /// throws InvalidCastException; other match kinds give null.
        /// </summary>
        public IResponseBlock FindCategory(CategorySearchCriteria criteria)
        {
            ResponseBlock by;
            switch (criteria.Match)
            {
                case CategoryMatch.Code:
                    return _responseBlocks.TryGetValue((int) criteria.SearchValue, out by) ? by : null;
                case CategoryMatch.Id:
                    return _responseIdToResponseBlockMapping.TryGetValue((string) criteria.SearchValue, out var block) ? block : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Empty until BuildCategoryLookupCache has run.
        /// </summary>
        public IEnumerable<ICategoryListReferenceBlock> UsedLists => _listBlocks;

        protected override bool IsWhitespaceOnly => true;
        
        public virtual IControlBlock Control { get; set; }
    }
}

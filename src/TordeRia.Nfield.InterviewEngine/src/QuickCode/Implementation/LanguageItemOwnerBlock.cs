/*
 * Base for blocks that own the items a language needs. It keeps lookup tables of questions,
 * category lists, pages, end pages, matrices and quota variables, plus a list of text styles.
 * Child blocks fill these tables while they are read, for example by finding this block as their
 * nearest ILanguageItemOwnerBlock and calling the Add or Set methods. Later code reads the tables
 * through the Find methods, which return null or a default when nothing matches. During
 * rearranging, styles children are folded into the style list and removed from the tree.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System;
    using System.Collections.Generic;
    using Helpers;
    using StructuredDocuments;

    internal abstract class LanguageItemOwnerBlock : CompoundBlockBase, ILanguageItemOwnerBlock
    {
        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            for (var node = FirstChild; node != null; )
            {
                // The sibling is taken before the node is removed, so the walk can continue from
                // the removed node's old position.
                var nextNode = node.NextSibling;
                var stylesBlock = node as IStylesBlock;
                if (stylesBlock != null)
                {
                    AddStyles(stylesBlock.Styles);
                    Document.RemoveDocumentElement(node);
                }
                node = nextNode;
            }
            base.RearrangeBlocks(blockFactory, argumentFactory);
        }

        public IEnumerable<Style> Styles
        {
            get
            {
                // The live list is returned, so styles added later are visible to earlier callers.
                return _textStyles;
            }
        }

        public void AddStyles(IEnumerable<Style> styles)
        {
            // A null sequence is ignored. Duplicate styles are kept, because styles are appended
            // in order.
            if (styles == null)
            {
                return;
            }

            foreach (var style in styles)
            {
                _textStyles.Add(style);
            }
        }

        public IQuestionBlock FindQuestion(int questionNumber)
        {
            IQuestionBlock q;
            _questions.TryGetValue(questionNumber, out q);
            return q;
        }

        public void AddQuestion(IQuestionBlock question)
        {
            Ensure.ArgumentNotNull(question, "question");

            // A later question with the same number replaces the earlier one.
            _questions[question.QuestionNumber] = question;
        }

        public void AddCategoryList(IListBlock categoryList)
        {
            Ensure.ArgumentNotNull(categoryList, "categoryList");

            // Ids are upper-cased with the invariant culture on both add and find, so "q1" and
            // "Q1" reach the same list.
            _categoryLists[categoryList.ListId.ToUpperInvariant()] = categoryList;
        }

        public IListBlock FindCategoryList(string listId)
        {
            Ensure.ArgumentNotNull(listId, "listId");

            IListBlock l;
            _categoryLists.TryGetValue(listId.ToUpperInvariant(), out l);
            return l;
        }

        public ICompoundBlock IntroBlock { get; set; }

        public ICompoundBlock IntroductionBlock { get; set; }

        public void SetEndpageBlock(IEndpageBlock endpageBlock, int endReason)
        {
            this._endpageBlocks[endReason] = endpageBlock;
        }

        public void SetPageBlock(string id, IPageBlock pageBlock)
        {
            // The first page registered for an id wins, matched without regard to case, and later
            // ones are ignored; in the end-page table the last write wins instead.
            if (!this._pageBlocks.ContainsKey(id))
            {
                this._pageBlocks[id] = pageBlock;
            }
        }

        public IPageBlock FindPage(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }
            IPageBlock page;
            if (!this._pageBlocks.TryGetValue(id, out page))
            {
                return null;
            }
            return page;
        }

        public IEndpageBlock FindEndpageBlock(Int32 endReason)
        {
            IEndpageBlock endpageBlock;
            if (!this._endpageBlocks.TryGetValue(endReason, out endpageBlock))
            {
                return null;
            }

            return endpageBlock;
        }

        public void AddMatrix(IMatrixBlock matrix)
        {
            string id;
            // A matrix without an Id child is not registered and so cannot be found.
            if (matrix.TryGetId(out id))
            {
                this._matrices[id] = matrix;
            }
        }

        public IMatrixBlock FindMatrix(string id)
        {
            IMatrixBlock matrix;
            this._matrices.TryGetValue(id, out matrix);
            return matrix;
        }

        public void AddQuotaVariable(IQuestionBlock questionBlock, IVariableReferenceArgument variableReferenceArgument)
        {
            this._quotaVariabes[questionBlock.QuestionNumber] = (questionBlock, variableReferenceArgument);
        }

        public (IQuestionBlock Question, IVariableReferenceArgument VariableReference) FindQuotaVariable(int questionNumber)
        {
            // When the number is missing, the out variable holds the default tuple, so Question
            // and VariableReference both come back null.
            this._quotaVariabes.TryGetValue(questionNumber, out (IQuestionBlock question, IVariableReferenceArgument variable) quotaVariableTuple);
            return quotaVariableTuple;
        }

        readonly Dictionary<int, IQuestionBlock> _questions = new Dictionary<int, IQuestionBlock>();
        readonly Dictionary<string, IListBlock> _categoryLists = new Dictionary<string, IListBlock>();
        readonly List<Style> _textStyles = new List<Style>();
        readonly Dictionary<Int32, IEndpageBlock> _endpageBlocks = new Dictionary<Int32, IEndpageBlock>();
        readonly Dictionary<string, IPageBlock> _pageBlocks = new Dictionary<string, IPageBlock>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, IMatrixBlock> _matrices = new Dictionary<string, IMatrixBlock>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<int, (IQuestionBlock, IVariableReferenceArgument)> _quotaVariabes = new Dictionary<int, (IQuestionBlock, IVariableReferenceArgument)>();
    }
}

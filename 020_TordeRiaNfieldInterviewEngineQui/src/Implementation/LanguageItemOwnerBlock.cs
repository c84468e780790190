/*
 * Base for blocks that own questions, category lists, text styles and intro/introduction blocks
 * for their subtree. Child blocks register themselves here while they are read. Examples are
 * ListBlock through AddCategoryList, and IntroBlock and IntroductionBlock through the two
 * properties. RearrangeBlocks later pulls styles blocks out of the tree into the Styles list.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.Collections.Generic;
    using TordeRia.Nfield.StructuredDocuments;

    internal abstract class LanguageItemOwnerBlock : CompoundBlockBase, ILanguageItemOwnerBlock
    {
        /// <summary>
        /// Keyed by question number; AddQuestion lets a later question with the same number replace
        /// the earlier one.
        /// </summary>
        private readonly IDictionary<int, IQuestionBlock> _questions = new Dictionary<int, IQuestionBlock>();
        /// <summary>
        /// Keys are stored upper-cased with the invariant culture, so "q1" and "Q1" refer to the
        /// same list.
        /// </summary>
        private readonly IDictionary<string, IListBlock> _categoryLists = new Dictionary<string, IListBlock>();

        private readonly IList<Style> _textStyles = new List<Style>();

        public LanguageItemOwnerBlock(IDocument<IBlock> document, IBlockFactory blockFactory)
            : base(document, blockFactory)
        {
        }

        public override void RearrangeBlocks()
        {
            // The next sibling is captured before a styles block may be removed, so the walk keeps
            // the original order.
            for (var childElement = FirstChild; childElement != null;)
            {
                var nextChild = childElement.NextSibling;

                var stylesBlock = childElement as IStylesBlock;
                if (stylesBlock != null)
                {
                    AddStyles(stylesBlock.Styles);
                    // The styles are copied first, then the block leaves the document and its
                    // styles remain only in Styles.
                    Document.RemoveDocumentElement(childElement);
                }

                childElement = nextChild;
            }

            // The base rearrangement runs only after the styles blocks are gone from the children.
            base.RearrangeBlocks();
        }

        public IEnumerable<Style> Styles
        {
            get { return _textStyles; }
        }

        /// <summary>
        /// A null sequence is ignored. Styles are appended in order and duplicates are kept.
        /// </summary>
        public void AddStyles(IEnumerable<Style> styles)
        {
            if (styles == null)
            {
                return;
            }

            foreach (var style in styles)
            {
                _textStyles.Add(style);
            }
        }

        /// <summary>
        /// Returns null when no question has that number, since TryGetValue leaves the out value at
        /// its default.
        /// </summary>
        public IQuestionBlock FindQuestion(int questionNumber)
        {
            IQuestionBlock question;
            _questions.TryGetValue(questionNumber, out question);
            return question;
        }

        public void AddQuestion(IQuestionBlock question)
        {
            Ensure.ArgumentNotNull(question, "question");
            _questions[question.QuestionNumber] = question;
        }

        public void AddCategoryList(IListBlock categoryList)
        {
            Ensure.ArgumentNotNull(categoryList, "categoryList");
            // A later list with the same ID, in any letter case, replaces the earlier one.
            _categoryLists[categoryList.ListId.ToUpperInvariant()] = categoryList;
        }

        public IListBlock FindCategoryList(string listId)
        {
            Ensure.ArgumentNotNull(listId, "listId");
            IListBlock categoryList;

            // Upper-casing here matches the key form used by AddCategoryList, so lookup ignores
            // case.
            _categoryLists.TryGetValue(listId.ToUpperInvariant(), out categoryList);

            return categoryList;
        }

        public ICompoundBlock IntroBlock { get; set; }

        public ICompoundBlock IntroductionBlock { get; set; }
    }
}

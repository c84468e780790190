using System;
using System.Collections.Generic;
using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// This block contains all that is in the quickcode.
    /// </summary>
    [BlockDefinition(BlockType.New)]
    internal sealed class NewBlock : LanguageItemOwnerBlock, INewBlock
    {
        /// <summary>
        /// Arguments read from the stream in order; only filled by ReadBlockContents.
        /// </summary>
        private readonly IList<IArgument> _arguments;
        private readonly IArgumentFactory _argumentFactory;
        /// <summary>
        /// Subroutine and language lookups ignore case, so names differing only in case share one
        /// entry and the later add wins.
        /// </summary>
        private readonly IDictionary<string, ISubroutineBlock> _subroutines = new Dictionary<string, ISubroutineBlock>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keyed by the language text of each language block; a repeated language replaces the
        /// earlier block.
        /// </summary>
        internal readonly IDictionary<string, ILanguageBlock> _languages = new Dictionary<string, ILanguageBlock>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="blockFactory"></param>
        /// <param name="argumentFactory"></param>
        public NewBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
            _arguments = new List<IArgument>();
        }

        /// <summary>
        /// Returns the BlockType for this block
        /// </summary>
        public override BlockType BlockType
        {
            get { return BlockType.New; }
        }

        /// <summary>
        /// Gets all the block contents from the stream
        /// </summary>
        /// <param name="reader">A IStreamReader object</param>
        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // The first argument must be an integer argument holding the count, or the cast
            // throws; its sign is ignored, so -3 reads three arguments just like 3.
            IIntegerArgument argumentCount = (IIntegerArgument)_argumentFactory.CreateArgumentFromReader(this, reader);
            for (int i = 0; i < Math.Abs(argumentCount.Value); i++)
            {
                IArgument argument = _argumentFactory.CreateArgumentFromReader(this, reader);
                _arguments.Add(argument);
            }
            // Inner blocks follow the arguments in the stream, so they must be read after them.
            ReadInnerBlocks(reader);
        }

        /// <summary>
        /// Moves a template block to the front when it is preceded only by intro, introduction,
        /// text style reference, put, subroutine and simple text blocks
        /// </summary>
        public override void RearrangeBlocks()
        {
            // The template only moves if every block before it is one of the allowed header kinds;
            // any other block leaves the order as is.
            bool rearrange = true;
            IDocumentElement<IBlock> searchBlock = this.FirstChild;
            while (searchBlock != null)
            {
                var blockType = searchBlock.Element.BlockType;
                if (blockType == BlockType.Template)
                    break;

                if (blockType != BlockType.Intro &&
                    blockType != BlockType.Introduction &&
                    blockType != BlockType.TextStyleReference &&
                    blockType != BlockType.Put &&
                    blockType != BlockType.Subroutine &&
                    blockType != BlockType.SimpleText)
                {
                    rearrange = false;
                    break;
                }

                searchBlock = searchBlock.NextSibling;
            }

            // searchBlock is null when no template was found, so nothing moves.
            if (rearrange && searchBlock != null)
            {
                this.RemoveChild(searchBlock);
                // Inserted through the base method so the template lands at the front of the
                // children.
                base.InsertChild(searchBlock);
            }

            // Base rearrangement runs after the template move so children are processed in their
            // final order.
            base.RearrangeBlocks();
        }

        /// <summary>
        /// Searches the entire document for the specified question.  If a language is specified, searches
        /// that language for the question.
        /// </summary>
        public IQuestionBlock FindQuestion(int questionNumber, string language)
        {
            // With a language given, an unknown language yields null instead of falling back to
            // the root search.
            if (!string.IsNullOrEmpty(language))
            {
                var lang = FindLanguage(language);
                return lang == null ? null : lang.FindQuestion(questionNumber);
            }

            return FindQuestion(questionNumber);
        }

        /// <summary>
        /// Finds the introduction block for a specified block.  If a language is specified, the introduction block
        /// for that language block is returned.
        /// </summary>
        /// <param name="language"></param>
        /// <returns>The introduction block for a specified block</returns>
        public ICompoundBlock FindIntroductionBlock(string language)
        {
            // No language means the root's own introduction block; an unknown language yields
            // null.
            if (string.IsNullOrEmpty(language))
                return this.IntroductionBlock;

            var lang = FindLanguage(language);
            return lang == null ? null : lang.IntroductionBlock;
        }

        /// <summary>
        /// Finds the intro block for a specified language
        /// </summary>
        /// <param name="language">Language to retrieve</param>
        /// <returns>The intro block</returns>
        public ICompoundBlock FindIntroBlock(string language)
        {
            // No language means the root's own intro block; an unknown language yields null.
            if (string.IsNullOrEmpty(language))
                return this.IntroBlock;

            var lang = FindLanguage(language);
            return lang == null ? null : lang.IntroBlock;
        }

        /// <summary>
        /// Gets the category list, specific to the specified language
        /// </summary>
        public IListBlock FindCategoryList(string listId, string language)
        {
            if (string.IsNullOrEmpty(language))
                return FindCategoryList(listId);

            var lang = FindLanguage(language);
            // Unlike the question and intro lookups, an unknown language falls back to the root's
            // category list.
            return lang == null ? FindCategoryList(listId) : lang.FindCategoryList(listId);
        }

        /// <summary>
        /// Adds a subroutine to the root block
        /// </summary>
        /// <param name="subroutine">Subroutine to add</param>
        public void AddSubroutine(ISubroutineBlock subroutine)
        {
            Ensure.ArgumentNotNull(subroutine, "subroutine");
            // A later subroutine with the same name, ignoring case, replaces the earlier one.
            _subroutines[subroutine.SubroutineName] = subroutine;
        }

        /// <summary>
        /// Finds a subroutine by name
        /// </summary>
        public ISubroutineBlock FindSubroutine(string name)
        {
            ISubroutineBlock subroutine;
            // A missing name leaves subroutine null, so callers get null rather than an exception.
            _subroutines.TryGetValue(name, out subroutine);
            return subroutine;
        }

        /// <summary>
        /// Adds a <see cref="ILanguageBlock"/> block to a collection of language blocks
        /// </summary>
        /// <param name="language">Language to add</param>
        public void AddLanguage(ILanguageBlock language)
        {
            Ensure.ArgumentNotNull(language, "language");
            _languages[language.Language.Text] = language;
        }

        /// <summary>
        /// Finds a specific <see cref="ILanguageBlock"/> block given a language loaded from the QCX file.
        /// </summary>
        /// <param name="language">Language to find</param>
        /// <returns>Found <see cref="ILanguageBlock"/> block</returns>
        public ILanguageBlock FindLanguage(string language)
        {
            ILanguageBlock block;
            // Returns null for an unknown language; a null name makes the dictionary throw.
            _languages.TryGetValue(language, out block);
            return block;
        }
    }
}

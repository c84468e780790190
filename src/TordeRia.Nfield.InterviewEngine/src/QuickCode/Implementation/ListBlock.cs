/*
 * Reads a category list, registers it with the nearest ILanguageItemOwnerBlock under its ListId,
 * and indexes its direct response children by response code and by Id for FindCategory. Child
 * blocks that reference other category lists are collected into UsedLists. Indexing runs only
 * after the inner blocks are read, because it walks the finished chain of children.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Helpers;
    using StructuredDocuments;

    [BlockDefinition(BlockType.CategoryList)]
    internal class ListBlock : CompoundBlockBase, IListBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.CategoryList;
            }
        }

        public string ListId { get; internal set; }

        public IEnumerable<ICategoryListReferenceBlock> UsedLists
        {
            get
            {
                return _listBlocks;
            }
        }

        public IResponseBlock FindCategory(int categoryReference)
        {
            ResponseBlock b;
            _responseBlocks.TryGetValue(categoryReference, out b);

            return b;
        }

        public IResponseBlock FindCategory(CategorySearchCriteria criteria)
        {
            ResponseBlock responseBlock;
            ResponseBlock responseBlockById;
            // Code criteria look up the int response code, and Id criteria look up the string Id
            // with case-sensitive matching; any other match kind returns null. SearchValue is cast
            // to int or string to suit the match, so a value of the other type throws.
            return criteria.Match == CategoryMatch.Code ?
                (_responseBlocks.TryGetValue(((int)criteria.SearchValue), out responseBlock) ? responseBlock : null) :
                (criteria.Match == CategoryMatch.Id
                    ? (_responseIdToResponseBlockMapping.TryGetValue((string)criteria.SearchValue,
                        out responseBlockById)
                        ? responseBlockById
                        : null)
                    : null);
        }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            var listIdArg = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            // An integer list id is turned into invariant text, so 12 becomes "12" and uses the
            // same key as a text id "12".
            ListId = (listIdArg is IIntegerArgument ? ((IIntegerArgument)listIdArg).Value.ToString(CultureInfo.InvariantCulture) : ((ITextArgument)listIdArg).Text);
            ReadInnerBlocks(reader, blockFactory, argumentFactory);
            RegisterWithHoldingBlock();

            BuildCategoryLookupCache(FirstChild);
        }

        private void RegisterWithHoldingBlock()
        {
            var holdingBlock = this.FindTypedParent<ILanguageItemOwnerBlock>();
            if (holdingBlock == null)
            {
                return;
            }

            holdingBlock.AddCategoryList(this);
        }

        private void BuildCategoryLookupCache(IDocumentElement<IBlock> block)
        {
            // Only direct children are visited, so responses nested deeper are not indexed.
            while (block != null)
            {
                var nextNode = block.NextSibling;

                var responseBlock = block.Element as ResponseBlock;
                if (responseBlock != null)
                {
                    // A repeated response code overwrites the earlier entry, whereas a repeated Id
                    // makes Dictionary.Add throw ArgumentException.
                    this._responseBlocks[responseBlock.ResponseCode] = responseBlock;
                    // Responses without an Id can be found by code only.
                    if (responseBlock.Id != null)
                    {
                        this._responseIdToResponseBlockMapping.Add(responseBlock.Id, responseBlock);
                    }
                }
                else
                {
                    var cl = block.Element as ICategoryListReferenceBlock;
                    if (cl != null)
                    {
                        _listBlocks.Add(cl);
                    }
                }

                block = nextNode;
            }
        }

        readonly Dictionary<int, ResponseBlock> _responseBlocks = new Dictionary<int, ResponseBlock>();
        readonly Dictionary<string, ResponseBlock> _responseIdToResponseBlockMapping = new Dictionary<string, ResponseBlock>();
        readonly List<ICategoryListReferenceBlock> _listBlocks = new List<ICategoryListReferenceBlock>();
    }
}

/*
 * A category list block identified by a list ID that may be stored as an integer or as text.
 * ReadBlockContents turns the ID argument into a string and reads the inner blocks. It then
 * registers the list with its ILanguageItemOwnerBlock so it can be found by ID.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.Globalization;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.CategoryList)]
    internal class ListBlock : CompoundBlockBase, IListBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public ListBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.CategoryList; }
        }

        public string ListId { get; internal set; }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            var id = _argumentFactory.CreateArgumentFromReader(this, reader);

            var intArg = id as IIntegerArgument;

            // An integer ID is formatted with the invariant culture, so 12 gives "12" and -3 gives
            // "-3". Any other argument is cast to ITextArgument, and that cast throws if the
            // argument is not text.
            ListId = intArg != null
                         ? intArg.Value.ToString(CultureInfo.InvariantCulture)
                         : ((ITextArgument) id).Text;

            ReadInnerBlocks(reader);

            // Registered after the inner blocks are read; with no owner ancestor, the list is not
            // registered.
            RegisterWithHoldingBlock();
        }

        private void RegisterWithHoldingBlock()
        {
            var holdingLanguageItemBlock = FindTypedParent<ILanguageItemOwnerBlock>();
            if (holdingLanguageItemBlock == null)
            {
                return;
            }

            holdingLanguageItemBlock.AddCategoryList(this);
        }
    }
}

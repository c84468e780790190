/*
 * A form item block that reads its definition argument and then its inner blocks. Before reading,
 * it records its position within the enclosing form as IndexInForm. That index is the count of
 * FormItem blocks reachable from the parent's first child at that moment. Field, Options and
 * QuestionType are forwarded from the definition argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.FormItem)]
    internal sealed class FormItemBlock : InputItemConstraintContainerBase, IFormItemBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public FormItemBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
            // -1 remains when there is no parent, or the parent has no children yet, when contents
            // are read.
            IndexInForm = -1;
        }

        /// <summary>
        /// Walks the sibling chain iteratively and recurses into each FirstChild, so FormItems
        /// nested at any depth are counted. For example, siblings [FormItem, If containing
        /// FormItem, Text] give 1 + 1 = 2.
        /// </summary>
        private int CountFormItemsInBlock(IBlock block)
        {
            var nItems = 0;
            var blockIt = block;

            while (true)
            {
                if (blockIt.BlockType == BlockType.FormItem)
                {
                    nItems++;
                }
                if (blockIt.FirstChild != null)
                {
                    nItems = nItems + CountFormItemsInBlock(blockIt.FirstChild.Element);
                }

                if (blockIt.NextSibling == null)
                {
                    break;
                }

                blockIt = blockIt.NextSibling.Element;
            }

            return nItems;
        }


        public override BlockType BlockType
        {
            get { return BlockType.FormItem; }
        }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The count is taken before this block's own inner blocks are read, so form items
            // nested inside this block are not yet in the tree and are not included.
            if (Parent != null && Parent.FirstChild != null)
            {
                IndexInForm = CountFormItemsInBlock(Parent.FirstChild.Element);
            }

            // The as-cast leaves ItemDefinition null if the factory returns any other argument
            // type.
            ItemDefinition = _argumentFactory.CreateArgumentFromReader(this, reader) as IFormItemDefinitionArgument;

            ReadInnerBlocks(reader);
        }

        public IFormItemDefinitionArgument ItemDefinition { get; private set; }

        public int IndexInForm { get; private set; }

        // Propagate stuff from definition

        public IField Field
        {
            // These getters dereference ItemDefinition, so they need ReadBlockContents to have
            // produced a form item definition argument.
            get { return ItemDefinition.Field; }
        }

        public QuestionnaireItemOptions Options
        {
            get { return ItemDefinition.Options; }
        }

        public QuickCodeQuestionType QuestionType
        {
            get { return ItemDefinition.ItemType; }
        }
    }
}

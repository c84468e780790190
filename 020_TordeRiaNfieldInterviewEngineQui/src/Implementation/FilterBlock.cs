/*
 * A filter block whose only content is one expression argument read from the stream.
 * ReadBlockContents asks the argument factory for a single argument and casts it to
 * IExpressionArgument. Unlike IfBlock, it reads no leading argument and no inner blocks.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Filter)]
    internal class FilterBlock : CompoundBlockBase, IIfBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public FilterBlock(IDocument<IBlock> document, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.Filter; }
        }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The direct cast throws InvalidCastException if the stream holds any other argument
            // type at this point.
            this.ExpressionArgument =
                (IExpressionArgument)
                    _argumentFactory.CreateArgumentFromReader(this, reader);
        }

        public IExpressionArgument ExpressionArgument { get; private set; }
    }
}

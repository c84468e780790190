/*
 * An if block that reads a condition expression and then its inner blocks. ReadBlockContents reads
 * and discards one argument. It then reads the expression argument and finally the nested blocks,
 * in that order because each read advances the shared reader.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.If)]
    internal class IfBlock : CompoundBlockBase, IIfBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public IfBlock(IDocument<IBlock> document, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.If; }
        }

        public IExpressionArgument ExpressionArgument { get; internal set; }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The result is discarded, but the read is needed so the next argument read starts at
            // the expression.
            _argumentFactory.CreateArgumentFromReader(this, reader);

            // The as-cast leaves ExpressionArgument null if the second argument is not an
            // expression.
            ExpressionArgument =
                _argumentFactory.CreateArgumentFromReader(this, reader) as IExpressionArgument;

            ReadInnerBlocks(reader);
        }
    }
}

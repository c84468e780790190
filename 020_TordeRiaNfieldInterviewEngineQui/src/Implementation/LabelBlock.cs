/*
 * A label block whose only content is one text block argument. No inner blocks are read.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Label)]
    internal class LabelBlock : CompoundBlockBase, ILabelBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public LabelBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.Label; }
        }

        public ITextBlockArgument Value { get; private set; }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            // The direct cast throws InvalidCastException if the argument is not a text block. The
            // reader is not null-checked here.
            Value = (ITextBlockArgument)_argumentFactory.CreateArgumentFromReader(this, reader);
        }
    }
}

/*
 * Compound block of type Button that holds an integer value and a text-block argument read from
 * its stream.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Button)]
    internal class ButtonBlock : CompoundBlockBase, IButtonBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public ButtonBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        #region IButtonBlock Members

        public override BlockType BlockType
        {
            get { return BlockType.Button; }
        }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            // The leading byte is read and discarded so that Value starts at the right offset. The
            // order is fixed: one byte, a 32-bit value, then the argument.
            reader.ReadByte();
            Value = reader.ReadInt32();
            Text = (ITextBlockArgument)_argumentFactory.CreateArgumentFromReader(this, reader);
        }

        public int Value { get; private set; }
        
        public ITextBlockArgument Text { get; private set; }

        #endregion
    }
}

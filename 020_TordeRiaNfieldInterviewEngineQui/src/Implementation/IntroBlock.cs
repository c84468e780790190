/*
 * An intro block that skips one argument and one byte, reads its inner blocks, and then registers
 * as the IntroBlock of its language-item owner. RearrangeBlocks moves the block within its parent
 * before running the base rearrangement.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Intro)]
    internal sealed class IntroBlock : CompoundBlockBase
    {
        private readonly IArgumentFactory _argumentFactory;

        public IntroBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.Intro; }
        }

        /// <summary>
        /// Removes then reinserts itself in the parent through InsertChild, so its final place is
        /// whatever InsertChild chooses rather than its stream order. Parent must be non-null here.
        /// </summary>
        public override void RearrangeBlocks()
        {
            var outerBlock = Parent;
            outerBlock.RemoveChild(this);
            outerBlock.InsertChild(this);
            base.RearrangeBlocks();
        }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Both reads only advance the reader past data this block does not keep.
            Unused.Parameter(_argumentFactory.CreateArgumentFromReader(this, reader));
            Unused.Parameters(
                reader.ReadByte() // qcLayoutSelect
                );

            ReadInnerBlocks(reader);

            // Done after the inner blocks are read, so the owner gets a fully loaded block.
            RegisterWithHoldingBlock();
        }

        private void RegisterWithHoldingBlock()
        {
            // With no owner of this type, the block is simply not registered. A later intro block
            // under the same owner replaces this one.
            var holdingLanguageItemBlock = FindTypedParent<ILanguageItemOwnerBlock>();
            if (holdingLanguageItemBlock == null)
            {
                return;
            }

            holdingLanguageItemBlock.IntroBlock = this;
        }
    }
}

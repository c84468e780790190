/*
 * An introduction block with no data of its own: it reads its inner blocks and then sets itself as
 * the IntroductionBlock of the ILanguageItemOwnerBlock returned by FindTypedParent.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Introduction)]
    internal sealed class IntroductionBlock : CompoundBlockBase
    {
        public IntroductionBlock(IDocument<IBlock> document, IBlockFactory blockFactory)
            : base(document, blockFactory)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.Introduction; }
        }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            ReadInnerBlocks(reader);

            RegisterWithHoldingBlock();
        }

        private void RegisterWithHoldingBlock()
        {
            // Returns quietly when there is no owner; otherwise it overwrites any earlier
            // introduction block on that owner.
            var holdingLanguageItemBlock = FindTypedParent<ILanguageItemOwnerBlock>();
            if (holdingLanguageItemBlock == null)
            {
                return;
            }

            holdingLanguageItemBlock.IntroductionBlock = this;
        }
    }
}

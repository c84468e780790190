/*
 * A heading block that skips one leading byte and then reads its inner blocks.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Heading)]
    internal class HeadingBlock : CompoundBlockBase
    {
        public HeadingBlock(IDocument<IBlock> document, IBlockFactory blockFactory)
            : base(document, blockFactory)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.Heading; }
        }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The byte is read only to advance the reader to the inner blocks; its value is
            // discarded.
            Unused.Parameters(
                reader.ReadByte() // qcHeading
                );

            ReadInnerBlocks(reader);
        }
    }
}

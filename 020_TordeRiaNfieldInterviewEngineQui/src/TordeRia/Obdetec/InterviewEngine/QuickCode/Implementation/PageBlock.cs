using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// The contents of a page. A page tag starts a new page and all block following will be 
    /// added to this page until a new page tag is found.
    /// </summary>
    [BlockDefinition(BlockType.Page)]
    internal sealed class PageBlock : CompoundBlockBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockFactory"></param>
        public PageBlock(IDocument<IBlock> document, IBlockFactory blockFactory)
            : base(document, blockFactory)
        {
        }

        /// <summary>
        /// Returns the Block type
        /// </summary>
        public override BlockType BlockType
        {
            get { return BlockType.Page; }
        }

        /// <summary>
        /// Gets all contents of the block
        /// </summary>
        /// <param name="reader">A IStreamReader object</param>
        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // One leading byte is read and dropped so the stream stays aligned for the inner
            // blocks.
            Unused.Parameter(reader.ReadByte());
            ReadInnerBlocks(reader);
        }
    }
}

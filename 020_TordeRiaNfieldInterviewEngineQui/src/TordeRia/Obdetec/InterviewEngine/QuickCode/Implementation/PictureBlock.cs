using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Displays a picture
    /// </summary>
    [BlockDefinition(BlockType.Picture)]
    internal sealed class PictureBlock : PictureBlockBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockFactory"></param>
        /// <param name="argumentFactory"></param>
        public PictureBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory, argumentFactory)
        {
        }

        /// <summary>
        /// Returns the BlockType for this block
        /// </summary>
        public override BlockType BlockType
        {
            get { return BlockType.Picture; }
        }

        protected override IArgument ReadFileNameArgument(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // The file name is the only argument in this block's layout.
            return ArgumentFactory.CreateArgumentFromReader(this, reader);
        }
    }
}

using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Displays a picture when the response for this question is selected
    /// </summary>
    [BlockDefinition(BlockType.PictureOnResponse)]
    internal sealed class PictureOnResponseBlock : PictureBlockBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockFactory"></param>
        /// <param name="argumentFactory"></param>
        public PictureOnResponseBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory) : base(document, blockFactory, argumentFactory)
        {
        }

        /// <summary>
        /// Returns the BlockType for this block
        /// </summary>
        public override BlockType BlockType
        {
            get { return BlockType.PictureOnResponse; }
        }

        protected override IArgument ReadFileNameArgument(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // unused argument preceding the file name
            Unused.Parameters(ArgumentFactory.CreateArgumentFromReader(this, reader)); 

            // The second argument is the file name and becomes RelativeFileNameArgument.
            return ArgumentFactory.CreateArgumentFromReader(this, reader);           
        }
    }
}

using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// An empty Block, used for whitespace and CR/LF's etc in the Quickcode
    /// </summary>
    internal sealed class NullBlock : BlockBase
    {
        /// <summary>
        /// One class serves several block types, so the type read from the stream is kept here.
        /// </summary>
        private readonly BlockType _blockType;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockType"></param>
        public NullBlock(IDocument<IBlock> document, BlockType blockType) : base(document)
        {
            _blockType = blockType;
        }

        /// <summary>
        /// Returns the Block type
        /// </summary>
        public override BlockType BlockType
        {
            get { return _blockType; }
        }

        /// <summary>
        /// If there is white space in the block.
        /// </summary>
        protected override bool IsWhitespaceOnly
        {
            // Always reports whitespace only, whatever type it was created for.
            get { return true; }
        }
    }
}

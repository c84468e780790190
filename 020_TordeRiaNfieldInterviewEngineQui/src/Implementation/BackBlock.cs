/*
 * Block of type Back. It inherits JumpBlockBase's loading, so its only content is a single
 * Location argument read from the stream.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Back)]
    internal class BackBlock : JumpBlockBase
    {
        public BackBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document, argumentFactory)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.Back; }
        }
    }
}

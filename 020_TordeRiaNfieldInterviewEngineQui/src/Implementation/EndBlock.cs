/*
 * Block of type End with no content of its own; it reads nothing after the line number that
 * BlockBase loads.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.End)]
    internal sealed class EndBlock : BlockBase, IEndBlock
    {
        public EndBlock(IDocument<IBlock> document)
            : base(document)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.End; }
        }
    }
}

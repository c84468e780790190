/*
 * Block of type EndUsable with no content of its own; it reads nothing beyond the line number that
 * BlockBase loads.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.EndUsable)]
    internal sealed class EndUsableBlock : BlockBase, IEndUsableBlock
    {
        public EndUsableBlock ( IDocument<IBlock> document )
            : base ( document )
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.EndUsable; }
        }
    }
}

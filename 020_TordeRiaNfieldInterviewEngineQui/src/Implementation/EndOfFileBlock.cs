/*
 * Block of type EndOfFile with no content of its own; it reads nothing beyond the line number that
 * BlockBase loads.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition ( BlockType.EndOfFile )]
    internal sealed class EndOfFileBlock : BlockBase, IEndOfFileBlock
    {
        public EndOfFileBlock ( IDocument<IBlock> document )
            : base ( document )
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.EndOfFile; }
        }
    }
}

/*
 * Block of type Dummy with no content of its own; it reads nothing after the line number that
 * BlockBase loads.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Dummy)]
    internal class DummyBlock : BlockBase, IDummyBlock
    {
        public DummyBlock(IDocument<IBlock> document)
            : base(document)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.Dummy; }
        }
    }
}

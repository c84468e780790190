/*
 * A goto block that relies on JumpBlockBase for all reading and differs only in reporting
 * BlockType.Goto.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Goto)]
    internal class GotoBlock : JumpBlockBase
    {
        public GotoBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document, argumentFactory)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.Goto; }
        }
    }
}

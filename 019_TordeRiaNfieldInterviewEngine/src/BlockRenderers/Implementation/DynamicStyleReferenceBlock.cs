using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Style reference block used in target blocks
    /// </summary>
    internal class DynamicStyleReferenceBlock : DynamicBlockBase, IStyleReferenceBlock
    {
        public DynamicStyleReferenceBlock(IDocument<IBlock> document)
            : base(document)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.StyleReference; }
        }

        public bool IsDefinition
        {
            get { return false; }
        }

        public IArgument StyleReference { get; set; }

        protected override bool IsWhitespaceOnly
        {
            // A style reference always counts as whitespace.
            get
            {
                // style verb ends with a white space anyway, so we just remove that
                return true;
            }
        }
    }
}

/*
 * Holds plain text created at runtime. It counts as whitespace when the text holds nothing but
 * spaces and tabs.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Simple text used in target blocks
    /// </summary>
    internal sealed class DynamicSimpleTextBlock : DynamicBlockBase, ISimpleTextBlock
    {

        public DynamicSimpleTextBlock(IDocument<IBlock> document)
            : base(document)
        {
        }

        public override BlockType BlockType
        {
            get { return BlockType.SimpleText; }
        }

        public string Text { get; set; }

        public void RemoveTrailingLineBreak()
        {
            // NA
            Unused.Parameter(this);
        }

        protected override bool IsWhitespaceOnly
        {
            // Only spaces and tabs are trimmed, so " \t" counts as whitespace but " \n" does not.
            get { return string.IsNullOrEmpty(Text.Trim(' ', '\t')); }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}

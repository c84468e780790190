/*
 * Reads a run of plain text and can trim its layout whitespace. It skips one leading byte, then
 * reads a Unicode string. When the preceding style reference block defines a style, leading
 * spaces, tabs and one newline are stripped. RemoveTrailingLineBreak is called by ResponseBlock
 * during rearrangement, and IsWhitespaceOnly uses the same stripping rule.
 */
using System;
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.SimpleText)]
    internal sealed class SimpleTextBlock : BlockBase, ISimpleTextBlock
    {

        #region ISimpleTextBlock Members

        public string Text { get; private set; }

        /// <summary>
        /// Removes only one trailing "\n"; a "\r" before it stays, so "A\r\n" becomes "A\r".
        /// </summary>
        public void RemoveTrailingLineBreak()
        {
            if (Text.EndsWith("\n", StringComparison.OrdinalIgnoreCase))
            {
                Text = Text.Substring(0, Text.Length - 1);
            }
        }

        #endregion

        #region QuestionBlockItem Overrides

        public bool IsInterviewDependent { get; }

        #endregion
        #region IBlock Members

        public override BlockType BlockType
        {
            get
            { 
                return BlockType.SimpleText;
            }
        }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Ignore the first character of the text block - it doesn't belong to the text itself
            reader.ReadByte();

            var styleReferenceBlock = FindStyleReferenceBlock();
            // FindStyleReferenceBlock runs before stripping, so the previous sibling must already
            // be linked. If it is not, no stripping happens.
            var text = reader.ReadUnicodeString();        

            if (styleReferenceBlock != null && styleReferenceBlock.IsDefinition)
            {
                text = StripWhiteSpace(text);
            }


            Text = text;
        }

        /// <summary>
        /// Trims leading spaces and tabs, then at most one newline. For example, " \tHi" gives
        /// "Hi", " \nHi" gives "Hi", and "\n\nHi" gives "\nHi".
        /// </summary>
        private static string StripWhiteSpace(string text)
        {
            text = text.TrimStart(' ', '\t');

            if (text.StartsWith("\n", StringComparison.Ordinal))
            {
                text = text.Length > 1 ? text.Substring(1) : string.Empty;
            }

            return text;
        }

        /// <summary>
        /// Looks at the previous sibling, or skips over one NullBlock to the sibling before it. It
        /// returns null when the block found is not a style reference.
        /// </summary>
        private IStyleReferenceBlock FindStyleReferenceBlock()
        {
            if (PreviousSibling != null)
            {
                if (!(PreviousSibling is NullBlock))
                {
                    return PreviousSibling as IStyleReferenceBlock;
                }

                if (PreviousSibling.PreviousSibling != null)
                {
                    return PreviousSibling.PreviousSibling as IStyleReferenceBlock;
                }                
            }

            return null;
        }

        protected override bool IsWhitespaceOnly
        {
            get 
            {
                // For example, " \t\n" strips to "" and counts as whitespace only, while "\n "
                // leaves " " and does not.
                return string.IsNullOrEmpty(StripWhiteSpace(Text));
            }
        }

        #endregion
    }
}

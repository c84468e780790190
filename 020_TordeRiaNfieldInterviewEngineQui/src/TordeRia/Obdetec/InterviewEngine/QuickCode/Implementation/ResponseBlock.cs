using TordeRia.Obdetec.StructuredDocuments;

namespace TordeRia.Obdetec.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// Represents a category (internal name for an answer in an question)
    /// </summary>
    [BlockDefinition(BlockType.Response)]
    internal class ResponseBlock : CompoundBlockBase, IResponseBlock
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="blockFactory"></param>
        public ResponseBlock(IDocument<IBlock> document, IBlockFactory blockFactory)
            : base(document, blockFactory)
        {
        }

        /// <summary>
        /// Display code
        /// </summary>
        public string DisplayCode { get; private set; }

        /// <summary> Gets the DisplayText property value</summary>
        public ICompoundBlock DisplayText { get; private set; }

        /// <summary>
        /// Answer code
        /// </summary>
        public string AnswerCode { get; private set; }

        /// <summary>
        /// Column offset
        /// </summary>
        public string ColumnOffset { get; private set; }

        /// <summary>
        /// Options for this response
        /// </summary>
        public QuestionnaireItemOptions Options { get; private set; }

        /// <summary>
        /// Returns the Block type
        /// </summary>
        public override BlockType BlockType
        {
            get { return BlockType.Response; }
        }

        /// <summary>
        /// Get the block contents from a IStreamReader
        /// </summary>
        /// <param name="reader">A IStreamReader</param>
        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader,"reader");
            DisplayCode = reader.ReadUnicodeString();
            // The display text is read as one nested block between the display code and the answer
            // code, and must be a compound block.
            DisplayText = (ICompoundBlock)BlockFactory.CreateBlockFromReader(Document, this, reader);
            AnswerCode = reader.ReadUnicodeString();
            ColumnOffset = reader.ReadUnicodeString();
            Options = (QuestionnaireItemOptions)reader.ReadInt64();
            // A no-control response also gets no-hide, stop-random and stop-auto-columns set.
            if ((Options & QuestionnaireItemOptions.NoControl) != 0)
            {
                Options |= (QuestionnaireItemOptions.NoHide | QuestionnaireItemOptions.StopRandom | QuestionnaireItemOptions.StopAutoColumns);
            }
            ReadInnerBlocks(reader);
        }

        /// <summary>
        /// Remove last linebreak (no need to "answer" a linebreak)
        /// </summary>
        public override void RearrangeBlocks()
        {
            // Only a trailing text block whose last child is simple text has its line break
            // removed.
            var textBlock = LastChild as TextBlock;
            if (textBlock != null)
            {
                var lastText = textBlock.LastChild as ISimpleTextBlock;
                if (lastText != null)
                {
                    lastText.RemoveTrailingLineBreak();
                }
            }

            base.RearrangeBlocks();
        }
    }
}

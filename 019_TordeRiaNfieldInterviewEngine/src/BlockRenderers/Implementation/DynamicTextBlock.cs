/*
 * A runtime container block of type GenericTextParent that DynamicBlockFactory fills with copied
 * text. Its string form is produced by BlockEvaluatorResult. It counts as whitespace only when a
 * recursive walk finds no simple-text block with visible text.
 */
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Compound text block used in target blocks
    /// </summary>
    internal class DynamicTextBlock : DynamicBlockBase, ICompoundBlock
    {
        public DynamicTextBlock(IDocument<IBlock> document)
            : base(document)
        {
            
        }

        public override bool IsContainer
        {
            get { return true; }
        }

        public override BlockType BlockType
        {
            get { return BlockType.GenericTextParent; }
        }

        public void RearrangeBlocks()
        {
            // NA
            Unused.Parameter(this);
        }

        public override string ToString()
        {
            var visiter = new BlockEvaluatorResult(this);
            return visiter.ToString();
        }

        protected override bool IsWhitespaceOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Because IsWhitespaceOnly is fixed to true, IsWhiteSpace depends entirely on this walk.
        /// </summary>
        protected override bool AllChildrenAreWhitespaceOnly
        {
            // NB: this is a recursive call
            get { return IsOnlyWhiteSpace(this); }
        }

        /// <summary>
        /// Determines if the specified block is whitespace only, recursively
        /// </summary>
        private bool IsOnlyWhiteSpace(IDocumentElement<IBlock> block)
        {
            // An empty child or sibling link ends that branch of the walk as whitespace.
            if (block==null)
            {
                return true;
            }

            var textBlock = block as ISimpleTextBlock;

            if (textBlock!=null && !textBlock.IsWhiteSpace)
            {
                return false;
            }

            // The walk goes depth-first: a node's subtree first, then its later siblings. Starting
            // from this block, the siblings after it are checked as well.
            if (!IsOnlyWhiteSpace(block.FirstChild))
            {
                return false;
            }

            // Nodes that are not simple text (for example style references) are not judged
            // themselves, only through their children.
            return  IsOnlyWhiteSpace(block.NextSibling);

        }
    }
}

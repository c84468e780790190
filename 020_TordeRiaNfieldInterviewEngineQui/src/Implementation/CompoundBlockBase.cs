/*
 * Abstract base for blocks that contain other blocks. ReadInnerBlocks repeatedly asks the block
 * factory to read one child and append it to this block until the reader is exhausted. It then
 * calls RearrangeBlocks, a hook that does nothing here but that subclasses may override.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class CompoundBlockBase : BlockBase, ICompoundBlock
    {
        private readonly IBlockFactory _blockFactory;
        
        protected CompoundBlockBase(IDocument<IBlock> document, IBlockFactory blockFactory)
            : base(document)
        {
            Ensure.ArgumentNotNull(blockFactory, "blockFactory");
            _blockFactory = blockFactory;
        }

        #region ICompoundBlock Members

        public sealed override bool IsContainer
        {
            get { return true; }
        }

        protected IBlockFactory BlockFactory
        {
            get { return _blockFactory; }
        }

        protected internal void ReadInnerBlocks(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // Each factory call consumes one length-prefixed child, so the loop ends exactly at
            // the end of this reader.
            while (!reader.IsAtEndOfStream)
            {
                BlockFactory.CreateBlockFromReader(Document, this, reader);    
            }
            RearrangeBlocks();
        }

        protected override bool AllChildrenAreWhitespaceOnly
        {
            get
            {
                // Walks the sibling chain and returns false at the first child that is not
                // whitespace. The walk also stops at a child whose Element is null. A block with
                // no children counts as all whitespace.
                for (IDocumentElement<IBlock> child = FirstChild; child != null && child.Element != null; child = child.NextSibling)
                {
                    if (!child.Element.IsWhiteSpace)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public virtual void RearrangeBlocks()
        {
            Unused.Parameter(this);
        }

        #endregion
    }
}

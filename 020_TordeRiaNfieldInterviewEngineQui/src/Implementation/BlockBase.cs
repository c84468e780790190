/*
 * Common base for every parsed block in the document tree. Loading reads the source line number
 * first and then hands the remaining bytes to ReadBlockContents, which subclasses override to read
 * their own arguments. Each instance also takes a process-wide, increasing ExecutionId when it is
 * constructed. Whitespace detection combines the block's own IsWhitespaceOnly flag, which is false
 * unless overridden, with a per-child check that compound subclasses supply.
 */
using System.Threading;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class BlockBase : DocumentElementBase<IBlock>, IBlock
    {
        protected BlockBase(IDocument<IBlock> document) : base(document)
        {
            // Interlocked keeps the IDs unique when blocks are built on several threads. The
            // counter starts at 0, so the first block gets 1.
            ExecutionId = Interlocked.Increment ( ref _currentExecutionId );
        }

        static private long _currentExecutionId;

        #region IBlock Members

        public abstract BlockType BlockType { get; }

        public sealed override IBlock Element
        {
            get { return this; }
        }

        public int LineNumber { get; private set; }
        
        public void LoadFrom ( IStreamReader reader )
        {
            Ensure.ArgumentNotNull ( reader, "reader" );
            // The line number comes before the type-specific contents, so overrides of
            // ReadBlockContents start reading just after it.
            LineNumber = reader.ReadInt32 ();
            ReadBlockContents ( reader );
        }

        public long ExecutionId { get; private set; }

        public bool IsWhiteSpace
        {
            get { return IsWhitespaceOnly && AllChildrenAreWhitespaceOnly; }
        }

        public IBlock FirstChildElement
        {
            get
            {
                IDocumentElement<IBlock> firstChild = FirstChild;
                // Null when the block has no children.
                return firstChild == null ? null : firstChild.Element;
            }
        }

        public IBlock NextSiblingElement
        {
            get
            {
                IDocumentElement<IBlock> nextSibling = NextSibling;
                return nextSibling == null ? null : nextSibling.Element;
            }
        }

        public override string Name
        {
            get { return BlockType.ToString (); }
        }

        protected virtual void ReadBlockContents ( IStreamReader reader )
        {
        }

        protected virtual bool AllChildrenAreWhitespaceOnly
        {
            get
            {
                return true;
            }
        }

        protected virtual bool IsWhitespaceOnly
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}

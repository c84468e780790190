namespace TordeRia.Nfield.StructuredDocuments
{
    /// <summary>
    /// Helper class for inserting a fragment that is a detached tree of document elements.
    /// NB: These should NOT be added to any document tree directly. Instead, the InsertAppend
    /// and InsertBefore will insert the children of the fragment, leaving the fragment itself
    /// empty. This should therefore usually remain a dumb helper class with no more browsing-
    /// related functionality of its own.
    /// </summary>
    public sealed class DocumentFragment<TElement> : DocumentNodeBase<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        /// <summary>
        /// The fragment records its document, so nodes taken from it may only be inserted into that
        /// document.
        /// </summary>
        public DocumentFragment(IDocument<TElement> document) : base(document)
        {
        }

        #region Overrides of DocumentNodeBase<TElement>

        public override TElement Element
        {
            get { return null; }
        }

        public override string Name
        {
            get { return null; }
        }

        /// <summary>
        /// This value makes the insert methods splice the children in instead of linking the
        /// fragment.
        /// </summary>
        public override DocumentNodeType NodeType
        {
            get { return DocumentNodeType.Fragment; }
        }

        public override bool IsContainer
        {
            get { return true; }
        }

        public override ILinkedDocumentNode<TElement> NextNode
        {
            get { return null; }
            set { throw new System.InvalidOperationException("Cannot add siblings to a fragment"); }
        }

        public override ILinkedDocumentNode<TElement> PreviousNode
        {
            get { return null; }
            set { throw new System.InvalidOperationException("Cannot add siblings to a fragment"); }
        }

        public override IDocumentElement<TElement> ParentNode
        {
            get { return null; }
            set { throw new System.InvalidOperationException("Cannot set parent on a fragment"); }
        }

        #endregion
    }
}

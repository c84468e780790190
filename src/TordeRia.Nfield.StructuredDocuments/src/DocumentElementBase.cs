/*
 * Serves as the base for ordinary tree elements: it fixes the node type to Element and keeps the
 * link properties that store real parent, sibling and document references, unlike the document and
 * fragment types, which return null and throw.
 */
namespace TordeRia.Nfield.StructuredDocuments
{
    /// <summary>
    /// Abstract class for elements that are linked doc nodes, i.e. can be put into
    /// a document tree.
    /// </summary>
    public abstract class DocumentElementBase<TElement> :
        DocumentNodeBase<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        /// <summary>
        /// Unlike a document, an element must be given a document; the base constructor rejects
        /// null here.
        /// </summary>
        protected DocumentElementBase(IDocument<TElement> document)
            : base(document)
        {
        }

        public sealed override DocumentNodeType NodeType
        {
            get { return DocumentNodeType.Element; }
        }

        #region Overrides of DocumentNodeBase<TElement>

        /// <summary>
        /// These overrides only forward to the base, but sealing them stops subclasses from
        /// changing how links are stored, which insertion and removal in DocumentNodeBase rely on.
        /// </summary>
        public sealed override ILinkedDocumentNode<TElement> NextNode
        {
            get
            {
                return base.NextNode;
            }

            set
            {
                base.NextNode = value;
            }
        }

        public sealed override ILinkedDocumentNode<TElement> PreviousNode
        {
            get
            {
                return base.PreviousNode;
            }

            set
            {
                base.PreviousNode = value;
            }
        }

        public sealed override IDocumentElement<TElement> ParentNode
        {
            get
            {
                return base.ParentNode;
            }

            set
            {
                base.ParentNode = value;
            }
        }

        public sealed override IDocument<TElement> DocumentNode
        {
            get
            {
                return base.DocumentNode;
            }

            set
            {
                base.DocumentNode = value;
            }
        }

        #endregion
    }
}

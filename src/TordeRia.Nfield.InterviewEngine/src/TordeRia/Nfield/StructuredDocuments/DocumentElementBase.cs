/*
 * Base for ordinary tree elements: it reports the Element node type and keeps the default link
 * behaviour from DocumentNodeBase. Whether an element can hold children stays at the base default
 * unless a subclass overrides IsContainer.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.StructuredDocuments
{
    internal abstract class DocumentElementBase<TElement> : DocumentNodeBase<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        public sealed override DocumentNodeType NodeType
        {
            get { return DocumentNodeType.Element; }
        }

        /// <summary>
        /// These are sealed pass-throughs, so element subclasses cannot replace sibling, parent or
        /// document linking.
        /// </summary>
        public sealed override ILinkedDocumentNode<TElement> NextNode
        {
            get { return base.NextNode; }
            set { base.NextNode = value; }
        }

        public sealed override ILinkedDocumentNode<TElement> PreviousNode
        {
            get { return base.PreviousNode; }
            set { base.PreviousNode = value; }
        }

        public sealed override IDocumentElement<TElement> ParentNode
        {
            get { return base.ParentNode; }
            set { base.ParentNode = value; }
        }

        public sealed override IDocument<TElement> DocumentNode
        {
            get { return base.DocumentNode; }
            set { base.DocumentNode = value; }
        }
    }
}

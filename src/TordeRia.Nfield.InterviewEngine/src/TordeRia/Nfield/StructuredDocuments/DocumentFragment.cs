/*
 * A parentless holding container with no element and no name. Inserting a fragment into a node
 * moves the fragment's children there in order and leaves the fragment empty; the fragment itself
 * is never inserted.
 */
using System;

namespace TordeRia.Nfield.StructuredDocuments
{
    internal sealed class DocumentFragment<TElement> : DocumentNodeBase<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        public override TElement Element { get { return null; } }
        public override string Name { get { return null; } }
        public override DocumentNodeType NodeType { get { return DocumentNodeType.Fragment; } }
        public override bool IsContainer { get { return true; } }

        /// <summary>
        /// The throwing setters keep a fragment out of any sibling chain and away from any parent.
        /// </summary>
        public override ILinkedDocumentNode<TElement> NextNode { get { return null; } set { throw new InvalidOperationException("Cannot add siblings to a fragment"); } }

        public override ILinkedDocumentNode<TElement> PreviousNode { get { return null; } set { throw new InvalidOperationException("Cannot add siblings to a fragment");  } }

        public override IDocumentElement<TElement> ParentNode
        {
            get { return null; }
            set { throw new InvalidOperationException("Cannot set parent on a fragment"); }
        }
    }
}

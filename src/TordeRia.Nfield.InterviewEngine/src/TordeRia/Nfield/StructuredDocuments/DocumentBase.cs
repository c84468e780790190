/*
 * Root node of a structured document tree: it has no element, always acts as a container and
 * refuses to be given siblings, a parent or an owning document. Removing an element through it
 * detaches the element from its parent and clears the element's document link. That lets the
 * element be inserted into another document later.
 */
using System;

namespace TordeRia.Nfield.StructuredDocuments
{
    internal abstract class DocumentBase<TElement> : DocumentNodeBase<TElement>, IDocument<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        protected DocumentBase()
        {
            // The root id '0' becomes the first entry of every tree path built under this
            // document.
            NodeId = "0";
        }
        public sealed override DocumentNodeType NodeType { get { return DocumentNodeType.Document; } }

        public override TElement Element { get { return null; } }

        public IDocument<TElement> RemoveDocumentElement(IDocumentElement<TElement> elementToRemove)
        {
            if (elementToRemove == null)
            {
                return this;
            }

            if (elementToRemove.Document != this)
            {
                throw new InvalidOperationException("Cannot remove element from another document");
            }

            var linkedChild = elementToRemove as ILinkedDocumentNode<TElement>;
            if (linkedChild == null)
            {
                throw new InvalidOperationException("Element to remove is not linked");
            }

            var parent = elementToRemove.Parent;
            if (parent != null)
            {
                parent.RemoveChild(elementToRemove);
            }

            // Clearing DocumentNode makes the element unrooted again, and the insertion check
            // accepts unrooted nodes in any document.
            linkedChild.DocumentNode = null;
            return this;
        }
        T IDocument<TElement>.FindElement<T>(FuncCallback<TElement, bool> condition)
        {
            // Adapts the interface's callback type to the Func-based search. The condition
            // receives the candidate cast to TElement, or null when the candidate is not one.
            return FindElement<T>(element => condition(element as TElement));
        }

        public sealed override bool IsContainer { get { return true; } }

        public sealed override ILinkedDocumentNode<TElement> NextNode { get { return null;} set {throw new InvalidOperationException("Cannot add siblings to a document");} }

        public sealed override ILinkedDocumentNode<TElement> PreviousNode { get { return null;} set { throw new InvalidOperationException("Cannot add siblings to a document"); } }

        public sealed override IDocumentElement<TElement> ParentNode
        {
            get { return null; } 
            set { throw new InvalidOperationException("Cannot set parent on a document"); }
        }

        public sealed override IDocument<TElement> DocumentNode
        {
            get { return null; } 
            set { throw new InvalidOperationException("Cannot set document on a document"); }
        }
    }
}

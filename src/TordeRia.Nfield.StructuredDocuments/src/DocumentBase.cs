/*
 * Provides the root node of a document tree. The root is a container with no parent, no siblings,
 * no owning document and no wrapped element, and its link setters throw so it cannot be placed
 * under another node. Besides the child operations it inherits, it can detach an element it owns.
 * It can also run a depth-first search over its subtree, which visits each node before that node's
 * children and the children before later siblings.
 */
using System;

namespace TordeRia.Nfield.StructuredDocuments
{
    public abstract class DocumentBase<TElement> :
        DocumentNodeBase<TElement>, IDocument<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        /// <summary>
        /// Passes null as the document; the base constructor allows that only because this instance
        /// is itself an IDocument, so the root's Document stays null.
        /// </summary>
        protected DocumentBase()
            : base(null)
        {

        }

        #region Overrides of DocumentNodeBase<TElement>

        public sealed override DocumentNodeType NodeType
        {
            get { return DocumentNodeType.Document; }
        }

        public override TElement Element
        {
            get { return null; }
        }

        #endregion

        #region Implementation of IDocument<TElement>

        public IDocument<TElement> RemoveDocumentElement(IDocumentElement<TElement> elementToRemove)
        {
            // A null element is ignored and the document is returned for chaining, as RemoveChild
            // does.
            if (elementToRemove == null)
            {
                return this;
            }
            // Ownership is read from the element's Document, which insertion sets to this document
            // for direct children and to the parent's Document further down.
            if (elementToRemove.Document != this)
            {
                throw new InvalidOperationException("Cannot remove element from another document");
            }

            var linkedElement = elementToRemove as ILinkedDocumentNode<TElement>;
            if (linkedElement == null)
            {
                throw new InvalidOperationException("Element to remove is not linked");
            }

            // An element with a parent is first unlinked from its sibling list through that
            // parent's RemoveChild; one without a parent only has its document link cleared below.
            var parent = elementToRemove.Parent;
            if (parent != null)
            {
                parent.RemoveChild(elementToRemove);
            }

            // Only this node's document link is cleared; its descendants are not visited and keep
            // their Document.
            linkedElement.DocumentNode = null;

            return this;
        }

        public T FindElement<T>(FuncCallback<TElement, bool> condition)
            where T : class, IStructuredDocumentElement
        {
            // The search starts at the first child, so the document itself never matches; the
            // found node, not its Element, is cast to T, giving null when nothing matches.
            return FindBlockStartingAt<T>(FirstChild, condition) as T;
        }

        #endregion

        #region Overrides of DocumentNodeBase<TElement>

        public sealed override bool IsContainer
        {
            get { return true; }
        }

        public sealed override ILinkedDocumentNode<TElement> NextNode
        {
            get { return null; }
            set { throw new InvalidOperationException("Cannot add siblings to a document"); }
        }

        public sealed override ILinkedDocumentNode<TElement> PreviousNode
        {
            get { return null; }
            set { throw new InvalidOperationException("Cannot add siblings to a document"); }
        }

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

        #endregion

        #region Private helper methods etc...

        IDocumentElement<TElement> FindBlockStartingAt<T>(IDocumentElement<TElement> block, FuncCallback<TElement, bool> condition)
        {
            if (block == null)
            {
                return null;
            }

            // A node matches when the node itself is a T and the condition accepts its Element;
            // for doc > [a > [a1], b] the visit order is a, a1, b.
            if (block is T && condition(block.Element))
            {
                return block;
            }

            IDocumentElement<TElement> found = FindBlockStartingAt<T>(block.FirstChild, condition);
            // Siblings are reached by recursion rather than a loop, so stack depth grows with both
            // nesting and the number of siblings.
            return found ?? FindBlockStartingAt<T>(block.NextSibling, condition);
        }

        #endregion
    }
}

/*
 * Keeps each node's place in a tree as links: its parent, its owning document, its first and last
 * child, and its previous and next sibling, so a node's children form a doubly linked list. Public
 * insert, remove and swap calls check their input, then hand off to private helpers that rewire
 * the list through LinkNodes and keep the first and last child pointers in step. A fragment is
 * never linked in itself; its children are moved over one at a time. The link properties are
 * virtual so that document and fragment types can pin them to null.
 */
using System;

namespace TordeRia.Nfield.StructuredDocuments
{

/// <summary>
/// Base class for wrapping a node element (like a leaf) into a linked node that has
/// parent, first and last child etc.
/// </summary>
    public abstract class DocumentNodeBase<TElement> :
        ILinkedDocumentNode<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        /// <summary>
        /// Every node except one that is itself an IDocument must name its document; a document
        /// passes null and so has no Document of its own.
        /// </summary>
        protected DocumentNodeBase(IDocument<TElement> document)
        {
            if (!(this is IDocument<TElement>))
            {
                Ensure.ArgumentNotNull(document, "document");
            }

            // Assigns the backing property directly, not through the virtual DocumentNode, whose
            // document override throws on set.
            Document = document;
        }

        #region Implementation of ILinkedDocumentNode

        public IDocument<TElement> Document { get; private set; }

        public IDocumentElement<TElement> FirstChild { get; private set; }

        /// <summary>
        /// Non-containers refuse children, because AssertThatChildCanBeInsertedInStructure throws
        /// for them.
        /// </summary>
        public virtual bool IsContainer
        {
            get { return false; }
        }

        public IDocumentElement<TElement> LastChild { get; private set; }

        public IDocumentElement<TElement> NextSibling { get; private set; }

        public abstract TElement Element { get; }

        public abstract string Name { get; }

        public abstract DocumentNodeType NodeType { get; }

        public IDocumentElement<TElement> Parent { get; private set; }

        public IDocumentElement<TElement> PreviousSibling { get; private set; }

        /// <summary>
        /// Walks up from the parent, casting each node itself (not its Element) to T. It stops at
        /// the first match, at a missing parent, or after testing a node whose Element is null,
        /// such as the document, so the search never climbs past such a node.
        /// </summary>
        public T FindTypedParent<T>() where T : class, IStructuredDocumentElement
        {
            IDocumentElement<TElement> parentOrAncestor = Parent;
            T documentParentOrAncestorType = parentOrAncestor as T;
            while (
                documentParentOrAncestorType == null
                && parentOrAncestor != null
                && parentOrAncestor.Element != null
            )
            {
                parentOrAncestor = parentOrAncestor.Parent;
                documentParentOrAncestorType = parentOrAncestor as T;
            }

            return documentParentOrAncestorType;
        }

        public IDocumentElement<TElement> AppendChild(IDocumentElement<TElement> newChild)
        {
            // Appending means inserting after the current last child; on an empty list LastChild
            // is null and the new child becomes both first and last.
            return InsertChildAfter(newChild, LastChild);
        }

        public IDocumentElement<TElement> InsertChild(IDocumentElement<TElement> newChild)
        {
            // Inserting at the front means inserting before FirstChild; a null FirstChild makes
            // PerformInsertBefore treat the list as empty.
            return InsertChildBefore(newChild, FirstChild);
        }

        public IDocumentElement<TElement> InsertChildAfter(
            IDocumentElement<TElement> newChild,
            IDocumentElement<TElement> insertAfter)
        {
            Ensure.ArgumentNotNull(newChild, "newChild");
            // The checks run before any link changes, so a rejected insert leaves the tree as it
            // was.
            AssertThatChildCanBeInsertedInStructure(newChild);

            // A fragment is not linked in itself; its children are moved in and the fragment is
            // left empty.
            return newChild.NodeType != DocumentNodeType.Fragment
                       ? PerformInsertAfter(newChild, insertAfter)
                       : InsertAllChildNodesAfter(newChild, insertAfter);
        }

        public IDocumentElement<TElement> InsertChildBefore(
            IDocumentElement<TElement> newChild,
            IDocumentElement<TElement> insertBefore)
        {
            Ensure.ArgumentNotNull(newChild, "newChild");
            AssertThatChildCanBeInsertedInStructure(newChild);

            return newChild.NodeType != DocumentNodeType.Fragment
                       ? PerformInsertBefore(newChild, insertBefore)
                       : InsertAllChildNodesBefore(newChild, insertBefore);
        }

        public IDocumentElement<TElement> RemoveChild(IDocumentElement<TElement> childToRemove)
        {
            if (childToRemove == null)
            {
                return this;
            }
            // Only a direct child can be removed; the check uses Parent, which insertion sets and
            // removal clears.
            if (childToRemove.Parent != this)
            {
                throw new InvalidOperationException("The current node is not the parent node of the node to be removed.");
            }

            var child = childToRemove as ILinkedDocumentNode<TElement>;
            if (child == null)
            {
                throw new InvalidOperationException("Child to remove should be a linked node.");
            }

            // The first and last pointers are moved while the child's sibling links are still
            // intact; removing an only child sets both to null.
            if (childToRemove == FirstChild)
            {
                FirstChild = childToRemove.NextSibling;
            }
            if (childToRemove == LastChild)
            {
                LastChild = childToRemove.PreviousSibling;
            }

            // Joins the neighbours on either side to each other; LinkNodes skips a null side, so
            // removing an end child just clears the remaining neighbour's link.
            LinkNodes(child.NextNode, child.PreviousNode);
            child.ParentNode = null;

            return this;
        }

        public IDocumentElement<TElement> SwapChildren(
            IDocumentElement<TElement> child,
            IDocumentElement<TElement> otherChild)
        {
            Ensure.ArgumentNotNull(child, "child");
            Ensure.ArgumentNotNull(otherChild, "otherChild");

            // When child belongs to another node, the call is handed to that parent, which then
            // requires otherChild to be its child too.
            if (child.Parent != this)
            {
                child.Parent.SwapChildren(child, otherChild);
                return this;
            }
            if (otherChild.Parent != this)
            {
                throw new InvalidOperationException("Cannot swap children unless they are siblings");
            }

            // The as casts give null for nodes that aren't linked, and PerformSwap rejects null
            // arguments.
            PerformSwap(child as ILinkedDocumentNode<TElement>, otherChild as ILinkedDocumentNode<TElement>);
            return this;
        }

        #endregion

        #region Implementation of ILinkedDocumentNode<TElement>

        /// <summary>
        /// Returns null when the sibling is not a linked node; the setter stores any value as the
        /// sibling.
        /// </summary>
        public virtual ILinkedDocumentNode<TElement> NextNode
        {
            get { return NextSibling as ILinkedDocumentNode<TElement>; }
            set { NextSibling = value; }
        }

        public virtual ILinkedDocumentNode<TElement> PreviousNode
        {
            get { return PreviousSibling as ILinkedDocumentNode<TElement>; }
            set { PreviousSibling = value; }
        }

        public virtual IDocumentElement<TElement> ParentNode
        {
            get { return Parent; }
            set { Parent = value; }
        }

        public virtual IDocument<TElement> DocumentNode
        {
            get { return Document; }
            set { Document = value; }
        }

        #endregion

        #region Private helper methods etc...

        IDocumentElement<TElement> PerformInsertAfter(
            IDocumentElement<TElement> newChild,
            IDocumentElement<TElement> insertAfter)
        {
            // A null insertAfter means insert at the front, so the node that will follow the new
            // one is the current FirstChild.
            var insertAfterLinkedNode = insertAfter as ILinkedDocumentNode<TElement>;
            // The new child must be a linked node; this hard cast throws otherwise.
            var newChildLinkedNode = (ILinkedDocumentNode<TElement>)newChild;
            ILinkedDocumentNode<TElement> insertBeforeLinkedNode = insertAfterLinkedNode != null
                                               ? insertAfterLinkedNode.NextNode
                                               : FirstChild as ILinkedDocumentNode<TElement>;

            // Link newchild.next to insertafter.next
            // Link newchild to insertafter
            LinkNodes(insertBeforeLinkedNode, newChildLinkedNode);
            // On an empty list both calls only clear the new node's own links, because LinkNodes
            // skips null ends.
            LinkNodes(newChildLinkedNode, insertAfterLinkedNode);

            // With no predecessor the new node goes to the front, which also covers an empty list.
            if (insertAfterLinkedNode == null)
            {
                FirstChild = newChildLinkedNode;
            }
            // Inserting after the last child makes the new node last; on an empty list both sides
            // are null, so it becomes first and last at once.
            if (insertAfterLinkedNode == LastChild)
            {
                LastChild = newChildLinkedNode;
            }

            newChildLinkedNode.ParentNode = this;
            // A document is its children's document because its own Document is null; any other
            // parent passes on the document it belongs to.
            newChildLinkedNode.DocumentNode = NodeType == DocumentNodeType.Document ? this as IDocument<TElement> : DocumentNode;

            return this;
        }

        IDocumentElement<TElement> PerformInsertBefore(
            IDocumentElement<TElement> newChild,
            IDocumentElement<TElement> insertBefore)
        {
            var insertBeforeLinkedNode = insertBefore as ILinkedDocumentNode<TElement>;
            var newChildLinkedNode = (ILinkedDocumentNode<TElement>) newChild;
            // A null insertBefore means append, so the node that will precede the new one is the
            // current LastChild.
            ILinkedDocumentNode<TElement> insertAfterLinkedNode = insertBeforeLinkedNode != null
                                              ? insertBeforeLinkedNode.PreviousNode
                                              : LastChild as ILinkedDocumentNode<TElement>;

            // Link newchild.prev to insertbefore.prev
            // Link newchild to insertbefore
            LinkNodes(newChildLinkedNode, insertAfterLinkedNode);
            LinkNodes(insertBeforeLinkedNode, newChildLinkedNode);

            // On an empty list insertBefore and FirstChild are both null, so the new node becomes
            // first here and last just below.
            if (insertBeforeLinkedNode == FirstChild)
            {
                FirstChild = newChildLinkedNode;
            }
            if (insertBeforeLinkedNode == null)
            {
                LastChild = newChildLinkedNode;
            }

            newChildLinkedNode.ParentNode = this;
            newChildLinkedNode.DocumentNode = NodeType == DocumentNodeType.Document ? this as IDocument<TElement> : DocumentNode;

            return this;
        }

        private void PerformSwap(ILinkedDocumentNode<TElement> child, ILinkedDocumentNode<TElement> otherChild)
        {
            Ensure.ArgumentNotNull(child, "child");
            Ensure.ArgumentNotNull(otherChild, "otherChild");

            // Make sure that child always preceeds otherChild, regardless of where they are in the family tree
            ILinkedDocumentNode<TElement> childCandidate = otherChild.NextNode;
            // Only the nodes after otherChild are visited; finding child among them means child
            // comes later, so the two variables trade places.
            while (childCandidate != null)
            {
                if (childCandidate != child)
                {
                    childCandidate = childCandidate.NextNode;
                    continue;
                }

                var tmp = child;
                child = otherChild;
                otherChild = tmp;
                break;
            }

            // For [a,b,c,d], swapping b and d: oldNext is c; b moves after d, giving [a,c,d,b];
            // then d moves before c, giving [a,d,c,b].
            ILinkedDocumentNode<TElement> oldNextNodeOfChild = child.NextNode;

            // Removal and reinsertion go through the public methods, so each step is checked again
            // and the first and last pointers stay correct.
            RemoveChild(child);
            InsertChildAfter(child, otherChild);

            // Adjacent children need one move: for [a,b,c], swapping b and c, moving b after c
            // already yields [a,c,b].
            if (oldNextNodeOfChild == otherChild)
            {
                return;
            }

            RemoveChild(otherChild);
            InsertChildBefore(otherChild, oldNextNodeOfChild);
        }

        /// <summary>
        /// Sets the back link on next and the forward link on previous; a null end is skipped,
        /// which is how list ends are represented.
        /// </summary>
        static void LinkNodes(ILinkedDocumentNode<TElement> next, ILinkedDocumentNode<TElement> previous)
        {
            if (next != null)
            {
                next.PreviousNode = previous;
            }
            if (previous != null)
            {
                previous.NextNode = next;
            }
        }

        void AssertThatChildCanBeInsertedInStructure(IDocumentElement<TElement> newChild)
        {
            if (!IsContainer)
            {
                throw new InvalidOperationException("Cannot append or insert children to an element that is not a container");
            }
            // Prevents cycles: a node may not become its own child or a child of any of its
            // descendants.
            if (newChild == this || IsNodeMyAncestor(newChild))
            {
                throw new InvalidOperationException(
                    "Cannot append or insert a node, or any ancestor of that node as a child of itself");
            }

            // A document has no Document of its own, so it compares against itself; a child with
            // no document yet is accepted.
            var myDoc = NodeType == DocumentNodeType.Document ? this as IDocument<TElement> : Document;
            var newChildDoc = newChild.Document;
            if (newChildDoc != null && newChildDoc != myDoc)
            {
                throw new InvalidOperationException(
                    "Cannot append or insert a node that is a descendant of an other document");
            }
        }

        IDocumentElement<TElement> InsertAllChildNodesAfter(
            IDocumentElement<TElement> container,
            IDocumentElement<TElement> insertAfter)
        {
            Ensure.ArgumentNotNull(container, "container");

            // Each child goes after the one moved before it, keeping order: fragment [a,b] after x
            // gives x,a,b. Every move re-enters InsertChildAfter, so each child is checked again,
            // including its document.
            IDocumentElement<TElement> lastInsertedChild = insertAfter;
            while (container.FirstChild != null)
            {
                var child = container.FirstChild;
                container.RemoveChild(child);
                InsertChildAfter(child, lastInsertedChild);
                lastInsertedChild = child;
            }

            return this;
        }

        IDocumentElement<TElement> InsertAllChildNodesBefore(
            IDocumentElement<TElement> container,
            IDocumentElement<TElement> insertBefore)
        {
            Ensure.ArgumentNotNull(container, "container");

            IDocumentElement<TElement> lastInsertedChild = insertBefore;
            // Works from the back, inserting each child before the one moved before it: fragment
            // [a,b] before y moves b, then a, giving a,b,y.
            while (container.LastChild != null)
            {
                var child = container.LastChild;
                container.RemoveChild(child);
                InsertChildBefore(child, lastInsertedChild);
                lastInsertedChild = child;
            }

            return this;
        }

        /// <summary>
        /// Walks upward from this node's parent; stopping on this ends the walk if the parent chain
        /// leads back here.
        /// </summary>
        bool IsNodeMyAncestor(IDocumentElement<TElement> newChild)
        {
            // NB: Check parents only since document cannot have fragments
            for (IDocumentElement<TElement> parent = Parent; parent != null && parent != this; parent = parent.Parent)
            {
                if (parent == newChild)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}

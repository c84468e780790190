/*
 * Implements a tree whose nodes link directly to their parent, first and last child and
 * neighbouring siblings, and record the document they belong to. Every insertion ends in
 * PerformInsert, which gives the node a new id from its parent's counter and rewires the links
 * through LinkNodes. Removal only relinks the neighbours and clears the parent. The ids form
 * root-to-node tree paths that LookupElementByTreePath walks back. Link changes go through virtual
 * setters, which documents and fragments override to refuse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.StructuredDocuments
{
    internal abstract class DocumentNodeBase<TElement> : ILinkedDocumentNode<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        /// <summary>
        /// This per-parent counter only grows, so ids are unique among all children ever inserted
        /// under this node. A node that is removed and reinserted gets a fresh id, so a tree path
        /// recorded earlier no longer finds it. The first child id is '1'.
        /// </summary>
        private int _lastChildId = 0;

        public IDocument<TElement> Document { get; set; }

        public Queue<string> TreePath
        {
            get
            {
                // Builds a new queue on each call, from the root's id down to this node's id, so
                // callers may consume it. For example, a document ('0'), its second inserted child
                // ('2') and that child's first child ('1') give the path 0, 2, 1.
                if (Parent == null) return new Queue<string>(new[] { NodeId });

                var treePath = Parent.TreePath;
                treePath.Enqueue(NodeId);
                return treePath;
            }
        }

        public string NodeId { get; set; }

        public IDocumentElement<TElement> FirstChild { get; private set; }

        public virtual bool IsContainer { get { return false; } }

        public IDocumentElement<TElement> LastChild { get; private set; }
        
        public abstract TElement Element { get; }

        public IDocumentElement<TElement> NextSibling { get; private set; }

        public abstract string Name { get;  }

        public abstract DocumentNodeType NodeType { get; }

        public IDocumentElement<TElement> Parent { get; private set; }

        public IDocumentElement<TElement> PreviousSibling { get; private set; }

        /// <summary>
        /// Climbs from the parent, casting the node objects themselves rather than their Element.
        /// The climb stops at the first ancestor with a null Element, such as a document or a
        /// fragment, and returns null when no match is found.
        /// </summary>
        public T FindTypedParent<T>() where T : class, IStructuredDocumentElement
        {
            IDocumentElement<TElement> node = Parent;
            var current = node as T;
            while (current == null && node != null && node.Element != null)
            {
                node = node.Parent;
                current = node as T;
            }
            return current;
        }

        public IDocumentElement<TElement> LookupElementByTreePath(Queue<string> treePathSuffixQueue)
        {
            Ensure.ArgumentNotNull(treePathSuffixQueue, "treePathSuffixQueue");

            if (treePathSuffixQueue.Count == 0)
            {
                return null;
            }

            // Scans this node and its following siblings for the id at the front of the queue. A
            // match dequeues that id and is either the result or the point where the search
            // continues into its children. The queue is consumed along the way, and null is
            // returned when no sibling matches.
            IDocumentElement<TElement> sibling = this;
            while (sibling != null)
            {
                var hint = treePathSuffixQueue.Peek();
                if (hint == sibling.NodeId)
                {
                    treePathSuffixQueue.Dequeue();
                    if (treePathSuffixQueue.Count == 0) return sibling;
                    return sibling.FirstChild.LookupElementByTreePath(treePathSuffixQueue);                    
                }
                sibling = sibling.NextSibling;
            }
            return null;
        }

        public IDocumentElement<TElement> AppendChild(IDocumentElement<TElement> newChild)
        {
            // With no children LastChild is null, which PerformInsertAfter treats as inserting at
            // the front, so the empty case works too.
            return InsertChildAfter(newChild, LastChild);
        }

        public IDocumentElement<TElement> InsertChild(IDocumentElement<TElement> newChild)
        {
            return InsertChildBefore(newChild, FirstChild);
        }

        /// <summary>
        /// A null insertAfter inserts at the front of the child list.
        /// </summary>
        public IDocumentElement<TElement> InsertChildAfter(IDocumentElement<TElement> newChild, IDocumentElement<TElement> insertAfter)
        {
            Ensure.ArgumentNotNull(newChild, "newChild");
            AssertThatChildCanBeInsertedInStructure(newChild);
            // The node is detached from its current parent first, so its old neighbours are
            // relinked before its own links are overwritten. Its document link survives the
            // detach, which is why the check above rejects nodes from another document.
            if (newChild.Parent != null)
            {
                newChild.Parent.RemoveChild(newChild);
            }

            if (newChild.NodeType != DocumentNodeType.Fragment)
            {
                return PerformInsertAfter(newChild, insertAfter);
            }
            return InsertAllChildNodesAfter(newChild, insertAfter);
        }

        public IDocumentElement<TElement> InsertChildBefore(IDocumentElement<TElement> newChild, IDocumentElement<TElement> insertBefore)
        {
            Ensure.ArgumentNotNull(newChild, "newChild");
            AssertThatChildCanBeInsertedInStructure(newChild);
            if (newChild.Parent != null)
            {
                newChild.Parent.RemoveChild(newChild);
            }
            if (newChild.NodeType != DocumentNodeType.Fragment)
            {
                return PerformInsertBefore(newChild, insertBefore);
            }
            return InsertAllChildNodesBefore(newChild, insertBefore);
        }

        /// <summary>
        /// Remove the childToRemove from the current document tree.
        /// To avoid a null-reference-exception, nothing is done if the childToRemove or its parent to removed is empty.
        /// </summary>
        /// <param name="childToRemove">The child to remove.</param>
        /// <returns>Current node.</returns>
        public IDocumentElement<TElement> RemoveChild(IDocumentElement<TElement> childToRemove)
        {
            if (childToRemove == null)
            {
                return this;
            }

            if (childToRemove.Parent != this)
            {
                throw new InvalidOperationException("The current node is not the parent node of the node to be removed.");
            }

            var linkedChild = childToRemove as ILinkedDocumentNode<TElement>;
            if (linkedChild == null)
            {
                throw new InvalidOperationException("Child to remove should be a linked node.");
            }

            // The first and last pointers are moved before relinking, while the removed node's own
            // sibling links still point at its neighbours.
            if (childToRemove == FirstChild)
            {
                FirstChild = childToRemove.NextSibling;
            }
            if (childToRemove == LastChild)
            {
                LastChild = childToRemove.PreviousSibling;
            }

            // The removed node keeps its old sibling links, NodeId and document link until the
            // next insertion overwrites the links and the id.
            LinkNodes(linkedChild.PreviousNode, linkedChild.NextNode);
            linkedChild.ParentNode = null;

            return this;
        }

        public IDocumentElement<TElement> SwapChildren(IDocumentElement<TElement> child, IDocumentElement<TElement> otherChild)
        {
            Ensure.ArgumentNotNull(child, "child");
            Ensure.ArgumentNotNull(otherChild, "otherChild");
            // When child belongs to another node, the call is forwarded to child's parent, which
            // then requires otherChild to be its child too.
            if (child.Parent != this)
            {
                child.Parent.SwapChildren(child, otherChild);
                return this;
            }
            if (otherChild.Parent != this)
            {
                throw new InvalidOperationException("Cannot swap children unless they are siblings");
            }
            PerformSwap(child as ILinkedDocumentNode<TElement>, otherChild as ILinkedDocumentNode<TElement>);
            return this;
        }

        /// <summary>
        /// Depth-first, pre-order search of the descendants only; this node itself is never tested.
        /// Only nodes that are T are offered to the condition.
        /// </summary>
        public T FindElement<T>(Func<T, bool> condition)
            where T : class, IStructuredDocumentElement
        {
            return FindBlockStartingAt(FirstChild, condition);
        }

        /// <summary>
        /// Sibling and parent links have private setters and change only through these virtual
        /// setters, which LinkNodes also uses. A sibling that is not a linked node reads as null.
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
        private IDocumentElement<TElement> PerformInsertAfter(IDocumentElement<TElement> newChild, IDocumentElement<TElement> insertAfter)
        {
            var insertAfterLinked = insertAfter as ILinkedDocumentNode<TElement>;
            var childLinked = (ILinkedDocumentNode<TElement>)newChild;
            // A null insertAfter means the front, so the old first child becomes the new node's
            // successor.
            var oldNext = insertAfterLinked == null ? FirstChild as ILinkedDocumentNode<TElement> : insertAfterLinked.NextNode;
            PerformInsert(insertAfterLinked, childLinked, oldNext);
            if (FirstChild == null || insertAfterLinked == null)
            {
                FirstChild = childLinked;
            }
            // This is also true when both are null, i.e. the list was empty. Appending to an empty
            // list therefore sets both FirstChild and LastChild to the new node.
            if (insertAfterLinked == LastChild)
            {
                LastChild = childLinked;
            }
            return this;
        }

        private IDocumentElement<TElement> PerformInsertBefore(IDocumentElement<TElement> newChild, IDocumentElement<TElement> insertBefore)
        {
            var insertBeforeLinked = insertBefore as ILinkedDocumentNode<TElement>;
            var childLinked = (ILinkedDocumentNode<TElement>)newChild;
            // A null insertBefore means insert at the end.
            var oldPrevious = insertBeforeLinked == null ? LastChild as ILinkedDocumentNode<TElement> : insertBeforeLinked.PreviousNode;
            PerformInsert(oldPrevious, childLinked, insertBeforeLinked);
            // This is also true for an empty list with a null insertBefore, because both sides are
            // null.
            if (insertBeforeLinked == FirstChild)
            {
                FirstChild = childLinked;
            }
            if (LastChild == null || insertBeforeLinked == null)
            {
                LastChild = childLinked;
            }
            return this;
        }

        private void PerformInsert(ILinkedDocumentNode<TElement> previous, ILinkedDocumentNode<TElement> insert, ILinkedDocumentNode<TElement> next)
        {
            // Perform the actual inserting
            insert.NodeId = CreateUniqueChildNodeId();
            LinkNodes(previous, insert);
            LinkNodes(insert, next);
            insert.ParentNode = this;
            // A document's own DocumentNode is null. So the children of a document point at the
            // document itself, while deeper children inherit this node's document, which is null
            // in a tree that is not yet rooted.
            insert.DocumentNode = NodeType == DocumentNodeType.Document ? (IDocument<TElement>)this : DocumentNode;
        }

        private string CreateUniqueChildNodeId()
        {
            _lastChildId++;

            // NB: _lastChildId is allready "the next id" as it is only used after "++" above.
            return _lastChildId.ToString(CultureInfo.InvariantCulture);
        }

        private void PerformSwap(ILinkedDocumentNode<TElement> child, ILinkedDocumentNode<TElement> otherChild)
        {
            Ensure.ArgumentNotNull(child, "child");
            Ensure.ArgumentNotNull(otherChild, "otherChild");

            // Check which child is first
            var datum = otherChild.NextNode;
            // Walks forward from otherChild; if child turns up later, the two are exchanged so
            // that child is always the earlier node.
            while (datum != null)
            {
                if (datum != child)
                {
                    datum = datum.NextNode;
                }
                else
                {
                    var swap = child;
                    child = otherChild;
                    otherChild = swap;
                    break;
                }
            }

            // Remembers the earlier node's successor as the anchor for moving the later node back.
            // For A B C D swapping B and D: afterFirst is C, B moves after D giving A C D B, then
            // D moves before C giving A D C B.
            var afterFirst = child.NextNode;

            // Both moves reinsert through the public methods, so the swapped nodes receive new
            // ids.
            RemoveChild(child);
            InsertChildAfter(child, otherChild);

            // Adjacent nodes are already swapped by the first move; A B C with B and C becomes A C
            // B.
            if (afterFirst == otherChild)
            {
                return;
            }

            RemoveChild(otherChild);
            InsertChildBefore(otherChild, afterFirst);
        }

        /// <summary>
        /// Accepts null on either side, so the same call links the ends of a list. Nothing is
        /// unlinked from the old neighbours.
        /// </summary>
        private static void LinkNodes(ILinkedDocumentNode<TElement> previous, ILinkedDocumentNode<TElement> next)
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

        private void AssertThatChildCanBeInsertedInStructure(IDocumentElement<TElement> newChild)
        {
            if (!IsContainer)
            {
                throw new InvalidOperationException("Cannot append or insert children to an element that is not a container");
            }

            // Rejects inserting a node into itself or into its own descendant, either of which
            // would make the parent chain circular.
            if (newChild == this || IsNodeMyAncestor(newChild))
            {
                throw new InvalidOperationException("Cannot append or insert a node, or any ancestor of that node as a child of itself");
            }

            // We allow non-rooted nodes to be inserted...
            var thisDocument = NodeType == DocumentNodeType.Document ? (IDocument<TElement>)this : Document;
            var newChildDocument = newChild.Document;
            // A node that is already in a document must be in this one. thisDocument is null for
            // an unrooted tree, so any rooted node is rejected there.
            if (newChildDocument != null && newChildDocument != thisDocument)
            {
                throw new InvalidOperationException("Cannot append or insert a node that is a descendant of an other document");
            }
        }

        private IDocumentElement<TElement> InsertAllChildNodesAfter(IDocumentElement<TElement> container, IDocumentElement<TElement> insertAfter)
        {
            Ensure.ArgumentNotNull(container, "container");

            // Each moved child becomes the anchor for the next one, which keeps the fragment's
            // order; the fragment is empty afterwards.
            var lastInsert = insertAfter;
            while (container.FirstChild != null)
            {
                var member = container.FirstChild;
                container.RemoveChild(member);
                InsertChildAfter(member, lastInsert);
                lastInsert = member;
            }

            return this;
        }

        private IDocumentElement<TElement> InsertAllChildNodesBefore(IDocumentElement<TElement> container, IDocumentElement<TElement> insertBefore)
        {
            Ensure.ArgumentNotNull(container, "container");
            // Takes children from the end and inserts each before the previous one, so order is
            // kept. For example, fragment X Y inserted before C gives Y C, then X Y C.
            var lastInsert = insertBefore;
            while (container.LastChild != null)
            {
                var member = container.LastChild;
                container.RemoveChild(member);
                InsertChildBefore(member, lastInsert);
                lastInsert = member;
            }

            return this;
        }

        private bool IsNodeMyAncestor(IDocumentElement<TElement> newChild)
        {
            // Walks up from this node's parent; the check against this stops the walk if the
            // parent chain ever loops back.
            for(var current = Parent; current != null && current != this; current = current.Parent)
            {
                if (current == newChild) return true;
            }
            return false;
        }

        private T FindBlockStartingAt<T>(IDocumentElement<TElement> block, Func<T, bool> condition) where T:class
        {
            T element = null;
            while (block != null)
            {
                // For each sibling, the code tests the node, then searches its subtree, then moves
                // on, so the first match in pre-order wins. A node that is T but fails the
                // condition is overwritten by the subtree result, which is null when nothing
                // matches.
                element = block as T;
                if (element != null)
                {
                    if (condition(element))
                    {
                        break;
                    }
                }

                element = FindBlockStartingAt(block.FirstChild, condition);
                if (element != null)
                {
                    break;
                }

                block = block.NextSibling;
            }
            return element;
        }        
    }
}

namespace TordeRia.Nfield.StructuredDocuments
{
    /// <summary>
    /// This is the base candidate for structured documents in general.
    /// Use this to define element structures/content, say a markup language.
    /// This interface is deliberately left without any specification of its value;
    /// if you want "values" you use something more specific and restricted for your needs.
    /// Use this when you want to create for instance a container interface which etc...
    /// </summary>
    /// <typeparam name="TElement">The strongly typed element.
    /// Consider that an element may hold its "payload" as well...</typeparam>
    public interface IDocumentElement<TElement> : IStructuredDocumentElement where TElement : class, IStructuredDocumentElement
    {
        /// <summary>
        /// Enum that says if this element node is a document, a element or a document fragment
        /// </summary>
        /// <value>The type of the node.</value>
        DocumentNodeType NodeType { get; }

    #region Document structure

        /// <summary>
        /// Gets the parent document this element belongs to.
        /// </summary>
        /// <value>The document element this document element belongs to.</value>
        IDocument<TElement> Document { get; set; }

        /// <summary>The node's id among its parent's children; the document's is "0".</summary>
        string NodeId { get; set; }

        /// <summary>The ids from the root down to this node.</summary>
        System.Collections.Generic.Queue<string> TreePath { get; }

        IDocumentElement<TElement> LookupElementByTreePath(System.Collections.Generic.Queue<string> treePathSuffixQueue);

        T FindElement<T>(System.Func<T, bool> condition) where T : class, IStructuredDocumentElement;

        /// <summary>
        /// Gets the element that contains this element, if any.
        /// </summary>
        /// <value>The document parent element, if any. Null otherwise.</value>
        IDocumentElement<TElement> Parent { get; }

        /// <summary>
        /// Gets the first child of this element, if any.
        /// </summary>
        /// <value>The document element's first child, if any. Null otherwise.</value>
        IDocumentElement<TElement> FirstChild { get; }

        /// <summary>
        /// Gets the last child of this element, if any.
        /// </summary>
        /// <value>The document element's last child, if any. Null otherwise.</value>
        IDocumentElement<TElement> LastChild { get; }

        /// <summary>
        /// Gets the element tat sibling to this element, if any.
        /// </summary>
        /// <value>The document element's next sibling, if any. Null otherwise.</value>
        IDocumentElement<TElement> NextSibling { get; }

        /// <summary>
        /// Gets the the element wrapped by this linked node
        /// </summary>
        /// <value>The element.</value>
        TElement Element { get; }

        /// <summary>
        /// Gets the element aton before this element, if any.
        /// </summary>
        /// <value>The document element's previous sibling, if any. Null otherwise.</value>
        IDocumentElement<TElement> PreviousSibling { get; }

        /// <summary>
        /// Typed search upwards in the structure
        /// </summary>
        /// <typeparam name="T">The type of element to look for as an ancestor to this element</typeparam>
        /// <returns>The ancestor of this element, of pseudo type T, null if not found</returns>
        T FindTypedParent<T>() where T : class, IStructuredDocumentElement;
    #endregion

    #region Document structure operations

        /// <summary>
        /// Appends the child.
        /// </summary>
        /// <param name="newChild">The new child.</param>
        /// <returns>The same instance, possibly with changes to its state,
        /// so that you can chain calls...</returns>
        IDocumentElement<TElement> AppendChild(IDocumentElement<TElement> newChild);

        /// <summary>
        /// Inserts at the front...
        /// </summary>
        /// <param name="newChild">The new child.</param>
        /// <returns>The same instance, possibly with changes to its state,
        /// so that you can chain calls...</returns>
        IDocumentElement<TElement> InsertChild(IDocumentElement<TElement> newChild);

        /// <summary>
        /// Inserts the child after the node given, if any
        /// </summary>
        /// <param name="newChild">The new child.</param>
        /// <param name="insertAfter">Insert after which sibling node</param>
        /// <returns>The same instance, possibly with changes to its state,
        /// so that you can chain calls...</returns>
        IDocumentElement<TElement> InsertChildAfter(IDocumentElement<TElement> newChild, IDocumentElement<TElement> insertAfter);

        /// <summary>
        /// Insert the child before the node given, if any
        /// </summary>
        /// <param name="newChild">The new child.</param>
        /// <param name="insertBefore">Insert before which sibling node</param>
        /// <returns>The same instance, possibly with changes to its state,
        /// so that you can chain calls...</returns>
        IDocumentElement<TElement> InsertChildBefore(IDocumentElement<TElement> newChild, IDocumentElement<TElement> insertBefore);

        /// <summary>
        /// Removes the given child from the current element
        /// </summary>
        /// <param name="childToRemove">The child to remove.</param>
        /// <returns>The same instance, possibly with changes to its state,
        /// so that you can chain calls...</returns>
        IDocumentElement<TElement> RemoveChild(IDocumentElement<TElement> childToRemove);

        /// <summary>
        /// Both nodes must have the same parent. If the first has another parent, the call is
        /// forwarded to it. Returns this instance.
        /// </summary>
        IDocumentElement<TElement> SwapChildren(IDocumentElement<TElement> child, IDocumentElement<TElement> otherChild);
    #endregion
    }

}

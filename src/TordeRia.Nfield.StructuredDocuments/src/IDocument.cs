namespace TordeRia.Nfield.StructuredDocuments
{
    /// <summary>
    /// The document is the root of a tree. It has no parent (unlike all other nodes)
    /// and also has no document (which all other nodes have).
    /// </summary>
    public interface IDocument<TElement> :
        IDocumentElement<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        /// <summary>
        /// Throws for an element owned by another document; null is a no-op.
        /// </summary>
        IDocument<TElement> RemoveDocumentElement(IDocumentElement<TElement> elementToRemove);

        /// <summary>
        /// Returns the first match in document order, or null.
        /// </summary>
        T FindElement<T>(FuncCallback<TElement, bool> condition)
            where T : class, IStructuredDocumentElement;
    }
}

namespace TordeRia.Nfield.StructuredDocuments
{
    /// <summary>
    /// We could have just subclassed based on element, document and fragment but
    /// having an enum make it easy to branch explicitly instead...
    /// </summary>
    public enum DocumentNodeType
    {
        Element,
        Fragment,
        /// <summary>
        /// Used to tell whether a node is its own owner when setting the document of its children.
        /// </summary>
        Document
    }
}

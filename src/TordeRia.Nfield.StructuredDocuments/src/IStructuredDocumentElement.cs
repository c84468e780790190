namespace TordeRia.Nfield.StructuredDocuments
{
    /// <summary>
    /// Abstract super-interface for structured document elements. Used as
    /// tag to constrain TContext for a document and used as constraint for TElements.
    /// </summary>
    public interface IStructuredDocumentElement
    {
        /// <summary>
        /// Tag to mark this document element as a "container", i.e. something that
        /// SHOULD contain other elements (or other elements COULD be nested in).
        /// </summary>
        bool IsContainer { get; }

        /// <summary>
        /// The name of the node. Give it whatever name you'd wish. This element is only meaningful for
        /// a container for instance, since a container has no text value (ref. values below). If this is
        /// a null then the actual type name should be used (implementors decide)
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }
    }
}

namespace TordeRia.Nfield.StructuredDocuments
{
    /// <summary>
    /// Extra mixin interface for things that can provide links to their parent document,
    /// their parent, siblings etc. Note that setting these properties should only be done if you
    /// know what you are doing since they will not do "combined" operations necessarily,
    /// i.e. setting parent might not modify any sibling to node relations (as siblings are
    /// stored in a list as opposed to the node itself). Only use if you know what you are doing.
    /// Also note that the setters are there so that the constructor of, say, the document
    /// base, can set the links correctly at construction.
    /// </summary>
    public interface ILinkedDocumentNode<TElement> :
        IDocumentElement<TElement>
        where TElement : class, IStructuredDocumentElement
    {
        /// <summary>
        /// These setters change one link only; the callers must keep both sides of every link
        /// consistent.
        /// </summary>
        ILinkedDocumentNode<TElement> NextNode { get; set; }
        ILinkedDocumentNode<TElement> PreviousNode { get; set; }
        IDocumentElement<TElement> ParentNode { get; set; }
        IDocument<TElement> DocumentNode { get; set; }
    }
}

/*
 * Compound category holder identified by a string list id.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    using StructuredDocuments;

    internal interface IListBlock : ICompoundBlock, ICategoryHolder
    {
        string ListId { get; }
    }
}

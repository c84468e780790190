/*
 * A compound block identified by a string ListId.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IListBlock : ICompoundBlock
    {

        string ListId { get; }
    }
}

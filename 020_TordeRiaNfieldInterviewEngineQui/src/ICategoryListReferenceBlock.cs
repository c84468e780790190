/*
 * A compound block whose argument refers to a category list.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ICategoryListReferenceBlock : ICompoundBlock
    {

        IArgument ListReferenceArgument { get; }
    }
}

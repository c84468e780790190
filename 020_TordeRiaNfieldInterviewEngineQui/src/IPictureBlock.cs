/*
 * A compound block whose argument gives a relative picture file name.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IPictureBlock : ICompoundBlock
    {

        IArgument RelativeFileNameArgument { get; }
    }
}

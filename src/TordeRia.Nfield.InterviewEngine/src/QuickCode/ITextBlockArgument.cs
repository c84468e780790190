/*
 * An argument that wraps a compound block of text.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ITextBlockArgument : IArgument
    {

        ICompoundBlock TextBlock { get; }
    }
}

/*
 * An argument carrying one string.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ITextArgument : IArgument
    {
        string Text { get; }
    }
}

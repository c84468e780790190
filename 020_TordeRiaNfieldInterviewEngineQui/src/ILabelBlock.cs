/*
 * A compound block whose value is a text block argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ILabelBlock : ICompoundBlock
    {

        ITextBlockArgument Value { get; }
    }
}

/*
 * A compound block holding a button's integer value and its text argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IButtonBlock : ICompoundBlock
    {

        int Value { get; }

        ITextBlockArgument Text { get; }
    }
}

/*
 * A compound block that is also a constraint and holds user interface options text.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IUserInterfaceOptionsBlock : ICompoundBlock, IInputItemConstraint
    {
        ITextBlockArgument Options { get; }
    }
}

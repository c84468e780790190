/*
 * A compound block that is also a constraint and holds a rendering directive text.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IRenderingDirectiveBlock : ICompoundBlock, IInputItemConstraint
    {
        ITextBlockArgument Directive { get; }
    }
}

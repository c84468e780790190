/*
 * A compound block holding a rendering template text argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IRenderingDirectivesBlock : ICompoundBlock
    {

        ITextBlockArgument Template { get; }
    }
}

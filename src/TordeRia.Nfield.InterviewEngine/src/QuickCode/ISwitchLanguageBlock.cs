/*
 * A block naming, as a text argument, the language to switch to.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ISwitchLanguageBlock : IBlock
    {

        ITextArgument Language { get; }
    }
}

/*
 * A language item owner that adds a language name argument and a right-to-left flag.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ILanguageBlock : ILanguageItemOwnerBlock
    {

        ITextArgument Language { get; }

        bool IsRightToLeft { get; }
    }
}

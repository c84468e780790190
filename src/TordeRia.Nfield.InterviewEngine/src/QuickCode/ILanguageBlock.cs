/*
 * Language item owner adding a language text argument, a language code and a right-to-left flag.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface ILanguageBlock : ILanguageItemOwnerBlock
    {
        ITextArgument Language { get; }
        bool IsRightToLeft { get; }
        string LanguageCode { get; }
    }
}

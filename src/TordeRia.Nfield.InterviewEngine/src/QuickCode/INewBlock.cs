/*
 * Extends the language item owner with lookups that also take a language string, plus subroutines
 * added and found by name, languages added and found by language string, and a settable init
 * block.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface INewBlock : ILanguageItemOwnerBlock
    {
        /// <summary>
        /// Overloads the inherited FindQuestion with a language argument, so implementers provide
        /// both signatures.
        /// </summary>
        IQuestionBlock FindQuestion(int questionNumber, string language);
        ICompoundBlock FindIntroductionBlock(string language);
        ICompoundBlock FindIntroBlock(string language);
        IListBlock FindCategoryList(string listId, string language);
        IEndpageBlock FindEndpageBlock(int endReason, string language);
        void AddSubroutine(ISubroutineBlock subroutine);
        IMatrixBlock FindMatrixBlock(string id, string language);
        ISubroutineBlock FindSubroutine(string name);
        void AddLanguage(ILanguageBlock language);
        ILanguageBlock FindLanguage(string language);
        IInitBlock InitBlock { get; set; }
        Implementation.IPageBlock FindPageBlock(string id, string language);
    }
}

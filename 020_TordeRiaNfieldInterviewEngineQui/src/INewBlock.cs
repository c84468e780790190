/*
 * Extends the language item owner with lookups that also take a language name, for questions,
 * intro and introduction blocks and category lists. It also keeps subroutines, found by name, and
 * language blocks, found by language string.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface INewBlock : ILanguageItemOwnerBlock
    {
        IQuestionBlock FindQuestion(int questionNumber, string language);
        ICompoundBlock FindIntroductionBlock(string language);
        ICompoundBlock FindIntroBlock(string language);
        IListBlock FindCategoryList(string listId, string language);
        
        void AddSubroutine(ISubroutineBlock subroutine);
        ISubroutineBlock FindSubroutine(string name);
        void AddLanguage(ILanguageBlock language);
        ILanguageBlock FindLanguage(string language);
    }
}

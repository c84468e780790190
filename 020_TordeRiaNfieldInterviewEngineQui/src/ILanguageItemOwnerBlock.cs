/*
 * A compound styles owner that registers questions, found by number, and category lists, found by
 * string id. It also holds settable intro and introduction blocks.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ILanguageItemOwnerBlock : ICompoundBlock, IStylesOwner
    {
        void AddQuestion(IQuestionBlock question);
        IQuestionBlock FindQuestion(int questionNumber);

        void AddCategoryList(IListBlock categoryList);
        IListBlock FindCategoryList(string listId);

        ICompoundBlock IntroBlock { get; set; }
        ICompoundBlock IntroductionBlock { get; set; }
    }
}

/*
 * Compound block that also owns styles and acts as a registry: items are added or set, then found
 * by key, with questions by number, category lists, matrices and pages by string id, and end pages
 * by end reason; intro and introduction blocks are settable.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface ILanguageItemOwnerBlock : ICompoundBlock, IStylesOwner
    {
        void AddQuestion(IQuestionBlock question);
        IQuestionBlock FindQuestion(int questionNumber);
        void AddCategoryList(IListBlock categoryList);
        IListBlock FindCategoryList(string listId);

        ICompoundBlock IntroBlock { get; set; }

        ICompoundBlock IntroductionBlock { get; set; }

        void SetEndpageBlock(IEndpageBlock endpageBlock, int endReason);

        void SetPageBlock(string id, Implementation.IPageBlock textBlock);

        Implementation.IPageBlock FindPage(string id);

        IEndpageBlock FindEndpageBlock(int endReason);

        void AddMatrix(IMatrixBlock matrix);

        IMatrixBlock FindMatrix(string id);

        /// <summary>
        /// Pairs a question with a variable reference; FindQuotaVariable looks the pair up by
        /// question number and returns both as a named tuple.
        /// </summary>
        void AddQuotaVariable(IQuestionBlock questionBlock, IVariableReferenceArgument variableReferenceArgument);

        (IQuestionBlock Question, IVariableReferenceArgument VariableReference) FindQuotaVariable(
            int questionNumber);
    }
}

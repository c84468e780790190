/*
 * Declares a contract for a block that is handed an ICategoryListReferenceBlock on activation and
 * reports it back as the active one.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExecutingCategoryListReference
    {
        void ActivateCategoryListReference(ICategoryListReferenceBlock listReferenceBlock);
        ICategoryListReferenceBlock ActiveCategoryListReference { get; }
    }
}

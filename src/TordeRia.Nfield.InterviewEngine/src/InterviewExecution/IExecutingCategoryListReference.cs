/*
 * Holds the category list reference block that is currently active for an executing block, and
 * lets a new one be activated.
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

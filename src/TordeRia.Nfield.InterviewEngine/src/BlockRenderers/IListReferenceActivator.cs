/*
 * Declares lookup of the list block that a category list reference points to, with optional use of
 * language and filter.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IListReferenceActivator
    {
        IListBlock Find(ICategoryListReferenceBlock block, IExecutionContext context, bool useLanguage);
        IListBlock Find(ICategoryListReferenceBlock block, IExecutionContext context, bool useLanguage, bool applyFilter);
        /// <summary>
        /// Deactivate takes an IListBlock, the same type this method returns, so that block can be
        /// handed back later.
        /// </summary>
        IListBlock FindAndActivate(ICategoryListReferenceBlock block, IExecutionContext context, bool useLanguage);
        void Deactivate(IListBlock block, IExecutionContext context);
    }
}

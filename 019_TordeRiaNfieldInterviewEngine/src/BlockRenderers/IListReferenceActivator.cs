/*
 * Finds and activates the list behind a category list reference, and deactivates a list, in an
 * execution context.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IListReferenceActivator
    {
        IListBlock FindAndActivate(ICategoryListReferenceBlock block, IExecutionContext context);

        void Deactivate(IListBlock block, IExecutionContext context);
    }
}

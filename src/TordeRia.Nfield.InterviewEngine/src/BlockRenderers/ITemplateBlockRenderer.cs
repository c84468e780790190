/*
 * Declares rendering of a template block into a tuple of template name and theme, using the
 * execution context.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface ITemplateBlockRenderer
    {
        (string name, string theme) RenderTemplate(ITemplateBlock block, IExecutionContext context);
    }
}

/*
 * Contract for rendering script and style sheet references as strings.
 */
namespace Nfield.Capi.Client.Core.TemplateHelpers
{
    public interface IReferencedFileLinksRenderer
    {
        string RenderScriptReferences();

        string RenderStyleSheetReferences();
    }
}

/*
 * Contract for turning collected script and style sheet references into output strings.
 */
namespace TordeRia.Nfield.Interviewing.Extensions
{
    public interface IReferencedFileLinksRenderer
    {
        string RenderScriptReferences();
        string RenderStyleSheetReferences();
    }
}

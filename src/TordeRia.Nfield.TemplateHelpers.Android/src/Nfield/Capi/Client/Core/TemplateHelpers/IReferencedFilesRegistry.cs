/*
 * Contract for registering script and style sheet file names as references.
 */
namespace Nfield.Capi.Client.Core.TemplateHelpers
{
    public interface IReferencedFilesRegistry
    {
        void AddScriptReference(string scriptFileName);

        void AddStyleSheetReference(string styleSheetName);
    }
}

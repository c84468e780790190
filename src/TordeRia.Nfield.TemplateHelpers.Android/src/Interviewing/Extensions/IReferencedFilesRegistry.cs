/*
 * Contract for collecting script and style sheet file names to be referenced.
 */
namespace TordeRia.Nfield.Interviewing.Extensions
{
    public interface IReferencedFilesRegistry
    {
        void AddScriptReference(string scriptFileName);
        void AddStyleSheetReference(string styleSheetName);
    }
}

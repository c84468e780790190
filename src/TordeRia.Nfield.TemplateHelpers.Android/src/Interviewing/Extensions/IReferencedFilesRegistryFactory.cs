/*
 * Contract that builds a new file registry on request and exposes it as Current, alongside a links
 * Renderer.
 */
using TordeRia.Nfield.Interviewing.Extensions;
namespace TordeRia.Nfield.Interviewing.Extensions
{
    public interface IReferencedFilesRegistryFactory
    {
        void CreateReferencedFileRegistry();
        IReferencedFileLinksRenderer Renderer { get; }
        IReferencedFilesRegistry Current { get; }

    }


}

/*
 * Contract for creating a referenced file registry and exposing the current one along with its
 * renderer.
 */
namespace Nfield.Capi.Client.Core.TemplateHelpers
{
    public interface IReferencedFilesRegistryFactory
    {
        void CreateReferencedFileRegistry();

        IReferencedFileLinksRenderer Renderer { get; }

        IReferencedFilesRegistry Current { get; }
    }
}

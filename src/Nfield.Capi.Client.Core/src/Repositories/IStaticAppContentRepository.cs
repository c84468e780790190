/*
 * Contract for reading static app content at a path as a Stream or as text.
 */
using System.IO;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IStaticAppContentRepository
    {
        Stream GetFile(string filePath);

        string GetFileContents(string filePath);
    }
}

/*
 * Contract for opening a static content file, given its relative path, as a stream.
 */
namespace Nfield.Capi.Client.Core.Repositories
{
    using System.IO;

    public interface IStaticContentRepository
    {
        Stream GetFile(string filePath);
    }
}

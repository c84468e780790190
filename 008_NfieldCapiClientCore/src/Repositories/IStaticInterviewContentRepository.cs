/*
 * Contract for opening static interview content at a file path as a Stream.
 */
using System.IO;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IStaticInterviewContentRepository
    {
        Stream GetFile(string filePath);
    }
}

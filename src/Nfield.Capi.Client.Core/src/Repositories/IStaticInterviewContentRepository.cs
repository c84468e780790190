/*
 * Returns a Stream for a static content file path.
 */
using System.IO;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IStaticInterviewContentRepository
    {
        Stream GetFile(string filePath);
    }
} 

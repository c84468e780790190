/*
 * Creates an archive wrapper, either empty for building or read from a stream.
 */
using System.IO;

namespace TordeRia.Compression
{
    public interface IZipFileFactory
    {
        IZipFile CreateZipFileWrapper();
        IZipFile CreateZipFileReaderWrapper(Stream zipStream);
    }
}

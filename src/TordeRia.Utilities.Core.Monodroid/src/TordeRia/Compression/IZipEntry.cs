/*
 * Contract for one archive entry: its name and extraction into a stream.
 */
using System.IO;


namespace TordeRia.Compression
{
    public interface IZipEntry
    {
        void Extract(Stream stream);
        string FileName { get; }
    }
}

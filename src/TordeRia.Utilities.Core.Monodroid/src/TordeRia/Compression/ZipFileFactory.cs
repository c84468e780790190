/*
 * Bound as a singleton IZipFileFactory, it hands out a new ZipFileWrapper per call, either empty
 * for building or read from the given stream.
 */
using System.IO;
using TordeRia.DependencyInjection;

namespace TordeRia.Compression
{
    [Binding(typeof(IZipFileFactory), Behavior = BindingBehavior.Singleton)]
    internal class ZipFileFactory : IZipFileFactory
    {
        public IZipFile CreateZipFileWrapper()
        {
            return new ZipFileWrapper();
        }

        public IZipFile CreateZipFileReaderWrapper(System.IO.Stream zipStream)
        {
            return new ZipFileWrapper(zipStream);
        }
    }
}

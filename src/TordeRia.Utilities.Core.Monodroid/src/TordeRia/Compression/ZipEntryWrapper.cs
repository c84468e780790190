/*
 * Adapts a DotNetZip entry to IZipEntry by passing extraction and the file name straight through
 * to the wrapped entry.
 */
using System.IO;


namespace TordeRia.Compression
{
    public class ZipEntryWrapper : IZipEntry
    {
        private readonly Ionic.Zip.ZipEntry _zipEntry;

        public ZipEntryWrapper(Ionic.Zip.ZipEntry entry)
        {
            _zipEntry = entry;
        }

        public void Extract(Stream stream)
        {
            _zipEntry.Extract(stream);
        }

        public string FileName
        {
            get { return _zipEntry.FileName; }
        }
    }
}

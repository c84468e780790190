/*
 * Wraps one DotNetZip ZipFile behind IZipFile, either created empty for writing or read from a
 * stream. Most members pass straight through to that archive. Enumeration wraps each library entry
 * in a ZipEntryWrapper, and disposal releases the inner archive through the DisposableObject
 * pattern.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using Ionic.Zip;


namespace TordeRia.Compression
{
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class ZipFileWrapper : DisposableObject, IZipFile
    {
        private readonly ZipFile _zipFile;

        public ZipFileWrapper()
        {
            // A new archive encodes entry names and comments as UTF-8, so non-ASCII names are
            // kept.
            _zipFile = new ZipFile(Encoding.UTF8);
        }

        public ZipFileWrapper(Stream zipStream)
        {
            // The existing archive's entry list is parsed from the given stream when the wrapper
            // is constructed.
            _zipFile = ZipFile.Read(zipStream);
        }

        public void AddEntry(string entryName, Stream stream)
        {
            // DotNetZip reads the source stream when Save runs, not here, so that stream must stay
            // open until then.
            _zipFile.AddEntry(entryName, stream);
        }

        public void AddFile(string fileName, string directoryPathInArchive)
        {
            _zipFile.AddFile(fileName, directoryPathInArchive);
        }

        public void AddDirectory(string directoryName, string directoryPathInArchive)
        {
            _zipFile.AddDirectory(directoryName, directoryPathInArchive);
        }

        public int Entries()
        {
            // The count includes entries added since the archive was read or created, even if they
            // have not been saved yet.
            return _zipFile.Count;
        }

        public void Save(Stream outputStream)
        {
            _zipFile.Save(outputStream);
        }

        public void Save(string fileName)
        {
            _zipFile.Save(fileName);
        }

        public void AddComment(string comment)
        {
            // This assignment replaces any earlier comment rather than appending to it.
            _zipFile.Comment = comment;
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_zipFile", Justification = "CodeAnalisis doesn't recognize null propagation")]
        protected override void Dispose(bool disposing)
        {
            // The inner archive is disposed only on an explicit Dispose while IsDisposed is false,
            // and base.Dispose is called either way.
            if(disposing && !IsDisposed)
            {
                _zipFile?.Dispose();
            }

            base.Dispose(disposing);
        }

        IEnumerator<IZipEntry> IEnumerable<IZipEntry>.GetEnumerator()
        {
            // Each enumeration lazily creates new wrapper objects, so two passes give equal
            // entries but different wrapper instances.
            foreach (var e in _zipFile)
            {
                yield return new ZipEntryWrapper(e);
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            foreach (var e in _zipFile)
            {
                yield return new ZipEntryWrapper(e);
            }
        }
    }
}

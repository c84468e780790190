/*
 * Contract for a zip archive. Entries, files or directories are added, a comment is set, and the
 * archive is saved to a stream or path. It can be counted and enumerated as IZipEntry items, and
 * disposing it releases the archive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;


namespace TordeRia.Compression
{
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface IZipFile : IDisposable, IEnumerable<IZipEntry>
    {
        void AddEntry(string entryName, Stream stream);
        void AddFile(string fileName, string directoryPathInArchive);
        void AddDirectory(string directoryName, string directoryPathInArchive);
        int Entries();
        void Save(Stream outputStream);
        void Save(string fileName);
        void AddComment(string comment);
    }
}

/*
 * Extension methods for System.IO.Compression archives. They extract all entries or a single entry
 * into a folder with overwrite, skipping entries whose path resolves outside that folder, and they
 * add an entry from text or bytes.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    using System;
    using System.IO;
    using System.IO.Compression;

    public static class ZipArchiveExtensions
    {
        /// <summary>
        /// Creates the destination if needed, then extracts every entry under its full name with
        /// overwrite on.
        /// </summary>
        public static void ExtractToDirectoryOverwriting(this ZipArchive archive, string destinationDirectoryName)
        {
            var destination = Directory.CreateDirectory(destinationDirectoryName);

            foreach (var file in archive.Entries)
            {
                file.ExtractToDirectory(destination.FullName, true);
            }
        }

        /// <summary>
        /// Resolves the entry's path under the destination and silently skips it if it escapes, for
        /// example an entry named ../x.txt. An entry with an empty Name is a directory entry, so it
        /// only creates the folder. If ExtractToFile throws, the entry is copied by stream into a
        /// truncated file instead.
        /// </summary>
        public static void ExtractToDirectory(this ZipArchiveEntry entry, string destinationDirectory, bool overwrite)
        {
            var destinationRoot = Path.GetFullPath(destinationDirectory);
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                destinationRoot += Path.DirectorySeparatorChar;
            }

            // Separators are trimmed from both ends of FullName so that a leading separator does
            // not make Path.Combine treat the entry as rooted.
            var destinationPath = Path.GetFullPath(Path.Combine(destinationRoot, entry.FullName.Trim(Path.DirectorySeparatorChar)));
            if (!destinationPath.StartsWith(destinationRoot, StringComparison.Ordinal))
            {
                return;
            }

            var directory = Path.GetDirectoryName(destinationPath);
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            if (!string.IsNullOrEmpty(entry.Name))
            {
                try
                {
                    entry.ExtractToFile(destinationPath, overwrite);
                }
                catch (Exception)
                {
                    using (var stream = entry.Open())
                    using (var fileStream = File.Open(destinationPath, FileMode.Create))
                    {
                        stream.CopyTo(fileStream);
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(destinationPath);
            }
        }

        /// <summary>
        /// Writes the text with StreamWriter's default UTF-8 encoding. Disposing the writer closes
        /// the entry stream, which completes the entry.
        /// </summary>
        public static void CreateEntryFromContent(this ZipArchive archive, string entryName, string entryContent)
        {
            using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
            {
                writer.Write(entryContent);
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes the raw bytes; BinaryWriter.Write(byte[]) adds no length prefix.
        /// </summary>
        public static void CreateEntryFromContent(this ZipArchive archive, string entryName, byte[] entryContent)
        {
            using (var writer = new BinaryWriter(archive.CreateEntry(entryName).Open()))
            {
                writer.Write(entryContent);
                writer.Flush();
            }
        }
    }
}

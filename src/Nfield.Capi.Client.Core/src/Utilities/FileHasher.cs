/*
 * Stores a file's hash in a sidecar text file named after it with .md5 appended, so data.zip gets
 * data.zip.md5, and compares later hashes against that file. All file work goes through
 * IFileAccess.
 */
using TordeRia.DependencyInjection;
using TordeRia;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(IFileHasher))]
    internal class FileHasher : IFileHasher
    {
        private readonly IFileAccess _fileAccess;

        public FileHasher(IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            _fileAccess = fileAccess;
        }

        public bool ExistsFileHash(string filePath)
        {
            Ensure.ArgumentNotNull(filePath, nameof(filePath));

            var hashFile = filePath + ".md5";
            return _fileAccess.FileExists(hashFile);
        }

        public bool IsHashChanged(string filePath, string hash)
        {
            Ensure.ArgumentNotNull(filePath, nameof(filePath));
            Ensure.ArgumentNotNull(hash, nameof(hash));

            var hashFile = filePath + ".md5";
            // A missing hash file counts as changed, so a file that was never hashed is treated as
            // new.
            if (!_fileAccess.FileExists(hashFile))
            {
                return true;
            }

            using (var stream = _fileAccess.OpenText(hashFile))
            {
                // The whole file content is compared ordinally, so any extra whitespace or newline
                // makes the hash count as changed.
                return !hash.Equals(stream.ReadToEnd(), System.StringComparison.Ordinal);
            }
        }

        public void WriteHash(string filePath, string hash)
        {
            Ensure.ArgumentNotNull(filePath, nameof(filePath));
            Ensure.ArgumentNotNull(hash, nameof(hash));

            var hashFile = filePath + ".md5";

            if (_fileAccess.FileExists(hashFile))
            {
                _fileAccess.DeleteFile(hashFile);
            }

            // Creates the parent folder when it is missing, because CreateText cannot create
            // folders.
            var directory = _fileAccess.GetDirectoryName(hashFile);
            if (!_fileAccess.FolderExists(directory))
            {
                _fileAccess.CreateFolder(directory);
            }

            using (var sw = _fileAccess.CreateText(hashFile))
            {
                // Write, unlike WriteLine, stores no trailing newline, which IsHashChanged's exact
                // comparison relies on.
                sw.Write(hash);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.DependencyInjection;
using TordeRia;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Nfield.Capi.Client.Core.Utilities
{
    /// <summary>
    /// Provides Directory/File access via abstractions so that the CapiApplication can be unit tested.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Binding(typeof(IFileAccess))]
    internal class FileAccess : IFileAccess
    {
        public bool FolderExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public void DeleteFolder(string path, bool recursive)
        {
            if (FolderExists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        public void DeleteFolders(string rootPath, IEnumerable<string> foldersToDelete, string extension)
        {
            var toRemove = foldersToDelete.ToList();
            toRemove.ForEach(folder =>
            {
                string path = System.IO.Path.Combine(rootPath, folder);
                Directory.Delete(path, true);
                File.Delete(path + extension);
            });
        }

        public void TryDeleteFolder(string path)
        {
            if (FolderExists(path))
            {
                foreach (string dir in GetFolders(path))
                {
                    var subDir = Path.Combine(path, dir);
                    DeleteFolder(subDir, true);
                }

                foreach (string filepath in GetFiles(path))
                {
                    try
                    {
                        DeleteFile(filepath);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    DeleteFolder(path, false);
                }
                catch
                {
                    // We need to try to only delete folder that is empty or logs collection contents might fail
                    // to extract due to a bad attempt to delete Logs folder that is still in use
                }
            }
        }

        public void DeleteFile(string filePath)
        {
            // Note: It's a no-op (and doesn't throw an exception) if the file doesn't exist
            if (FileExists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public void DeleteFiles(IEnumerable<string> files)
        {
            Ensure.ArgumentNotNull(files, nameof(files));

            foreach (string file in files)
            {
                DeleteFile(file);
            }
        }

        public void MoveFile(string sourceFileName, string destinationFileName)
        {
            // Note: It's a no-op (and doesn't throw an exception) if source file doesn't exist
            // See .NET implementation: http://referencesource.microsoft.com/#mscorlib/system/io/file.cs,a6f16d0ed705c3a5
            if (FileExists(sourceFileName))
            {
                File.Move(sourceFileName, destinationFileName);
            }
        }

        public void CopyFile(string sourceFileName, string destinationFileName, bool overwrite)
        {
            // Note: It's a no-op (and doesn't throw an exception) if source file doesn't exist
            // See .NET implementation: http://referencesource.microsoft.com/#mscorlib/system/io/file.cs,804048765b07f211
            if (FileExists(sourceFileName))
            {
                File.Copy(sourceFileName, destinationFileName, overwrite);
            }
        }

        public void WriteFile(string filePath, byte[] data)
        {
            using (var sourceStream = new MemoryStream(data))
            using (var fileStream = File.Create(filePath))
            {
                fileStream.Write(sourceStream.ToArray(), 0, (int)sourceStream.Length);
            }
        }

        public IEnumerable<string> GetFolderLocations(string path)
        {
            return FolderExists(path) ? Directory.GetDirectories(path) : Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetFolders(string path)
        {
            return !FolderExists(path)
                ? Enumerable.Empty<string>()
                : Directory.GetDirectories(path).Select(Path.GetFileName);
        }

        /// <summary>
        /// Returns the full path name for all files.
        /// </summary>
        /// <param name="path">Survey Directory Paths</param>
        public IEnumerable<string> GetFiles(string path)
        {
            return FolderExists(path) ? Directory.GetFiles(path) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Returns the file names of all files without the excluded extension.
        /// </summary>
        /// <param name="path">Survey Directory Paths</param>
        /// <param name="excludeExtension">Ignoring extension Ex: .md5</param>
        public IEnumerable<string> GetFiles(string path, string excludeExtension)
        {
            return !FolderExists(path)
                ? Enumerable.Empty<string>()
                : Directory.GetFiles(path)
                    .Where(fileName => Path.GetExtension(fileName) != excludeExtension)
                    .Select(Path.GetFileName);
        }

        public StreamReader OpenText(string filePath)
        {
            return File.OpenText(filePath);
        }

        public Stream Create(string filePath)
        {
            return File.Create(filePath);
        }

        public System.IO.StreamWriter CreateText(string filePath)
        {
            return File.CreateText(filePath);
        }

        public void CreateFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        public Stream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public Stream OpenWrite(string path)
        {
            return File.OpenWrite(path);
        }

        public FileStream GetFileStream(string path, FileMode mode, System.IO.FileAccess access, FileShare share,
            int bufferSize, bool useAsync)
        {
            return new FileStream(path, mode, access, share, bufferSize, useAsync);
        }

        public string GetRandomFileName()
        {
            return Path.GetRandomFileName();
        }

        public string GetFileName(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public long GetFileLength(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            return fileInfo.Length;
        }

        public DateTime GetLastWriteTimeUtc(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            return fileInfo.LastWriteTimeUtc;
        }
    }
}

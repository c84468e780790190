/*
 * Puts folder, file, stream and path operations behind one interface. Opening methods hand back a
 * StreamReader, Stream, StreamWriter or FileStream, which the caller must dispose. GetFileStream
 * passes through the full FileStream mode, access, share, buffer size and async options.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IFileAccess
    {
        bool FolderExists(string path);

        bool FileExists(string filePath);

        void DeleteFolder(string path, bool recursive);

        void TryDeleteFolder(string path);

        void DeleteFolders(string rootPath, IEnumerable<string> foldersToDelete, string extension);

        void DeleteFile(string filePath);
        
        void DeleteFiles(IEnumerable<string> files);

        void MoveFile(string sourceFileName, string destinationFileName);

        void CopyFile(string sourceFileName, string destinationFileName, bool overwrite);

        void WriteFile(string filePath, byte[] data);
        IEnumerable<string> GetFolderLocations(string path);

        IEnumerable<string> GetFolders(string path);

        IEnumerable<string> GetFiles(string path);
        /// <summary>
        /// This overload skips files that have excludeExtension.
        /// </summary>
        IEnumerable<string> GetFiles(string path, string excludeExtension);

        StreamReader OpenText(string filePath);

        Stream Create(string filePath);

        StreamWriter CreateText(string filePath);

        void CreateFolder(string path);

        Stream OpenRead(string path);

        Stream OpenWrite(string path);

        FileStream GetFileStream(string path, FileMode mode, System.IO.FileAccess access, FileShare share, int bufferSize, bool useAsync);

        string GetRandomFileName();

        string GetFileName(string filePath);

        string GetDirectoryName(string path);

        long GetFileLength(string filePath);

        /// <summary>
        /// The time is in UTC, so compare it only with UTC values.
        /// </summary>
        DateTime GetLastWriteTimeUtc(string filePath);
    }
}

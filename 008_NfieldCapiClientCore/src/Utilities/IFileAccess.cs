/*
 * Contract that wraps file system work behind one interface: existence checks, creating, moving,
 * copying and deleting files and folders, listing contents, opening readers, writers and streams,
 * temp file names, path parts and file length.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IFileAccess
    {
        bool FolderExists(string path);

        bool FileExists(string filePath);

        void DeleteFolder(string path, bool recursive);

        /// <summary>
        /// DeleteFolders takes a root path, a list of folder names and an extension together.
        /// </summary>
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
        /// This overload lists files while excluding those with excludeExtension.
        /// </summary>
        IEnumerable<string> GetFiles(string path, string excludeExtension);

        /// <summary>
        /// OpenText, Create, CreateText, OpenRead and OpenWrite all return IDisposable readers,
        /// writers or streams.
        /// </summary>
        StreamReader OpenText(string filePath);

        Stream Create(string filePath);

        StreamWriter CreateText(string filePath);

        void CreateFolder(string path);

        Stream OpenRead(string path);

        Stream OpenWrite(string path);

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        String GetTempFileName();

        String GetFileName(String filePath);

        /// <summary>
        /// IPathProvider declares a GetDirectoryName with the same shape.
        /// </summary>
        String GetDirectoryName(String path);

        long GetFileLength(string filePath);
    }
}

/*
 * Unpacks downloaded template and theme zip archives into their folders and records the hash each
 * came with, which the Has...Changed methods later compare against. A null or empty template name
 * means the default template. For it, the views DLL and any matching PDB come from the archive
 * root, and the Content and Scripts folders are unpacked, with that prefix removed, into the
 * default content and scripts paths. Named templates and themes are unpacked whole into a folder
 * cleared beforehand. Entries that would resolve outside the target folder are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(ITemplateWriter))]
    public class TemplateWriter : ITemplateWriter
    {
        public const string ContentFolder = "Content";
        public const string ScriptsFolder = "Scripts";

        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly IFileAccess _fileAccess;

        public TemplateWriter(IPathProvider pathProvider, IFileHasher fileHasher, IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileHasher, "fileHasher");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");

            _pathProvider = pathProvider;
            _fileHasher = fileHasher;
            _fileAccess = fileAccess;
        }

        /// <summary>
        /// Uses the same check as in SurveyWriter: the resolved path must start with the base
        /// folder plus a separator, so "..\x.dll" under base "C:\t" is rejected.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string fileName)
        {
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseFolder, fileName));
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Deletes the existing file first, then extracts the archive entry named like the target
        /// file into the target's directory. If the archive has no such entry, the old file stays
        /// deleted and the PDB step is skipped.
        /// </summary>
        private void SaveViews(ZipFile zippedData, string path)
        {
            if (_fileAccess.FileExists(path))
            {
                _fileAccess.DeleteFile(path);
            }

            var filename = Path.GetFileName(path);
            var directory = Path.GetDirectoryName(path) ?? string.Empty;

            if (!zippedData.ContainsEntry(filename))
            {
                return;
            }

            zippedData[filename].Extract(directory);

            // The Pdb files come separetely (not embeded) so we extract them and fore delete them beforehand in case of an upgrade
            var pdbName = Path.GetFileNameWithoutExtension(filename) + ".pdb";
            _fileAccess.DeleteFile(Path.Combine(directory, pdbName));

            if (zippedData.ContainsEntry(pdbName))
            {
                zippedData[pdbName].Extract(directory);
            }
        }

        private void ExtractFolder(IEnumerable<ZipEntry> zippedData, string destinationFolder, string zipFolder)
        {
            if (_fileAccess.FolderExists(destinationFolder))
            {
                _fileAccess.DeleteFolder(destinationFolder, true);
            }

            // The +1 skips the separator after the folder name; for "Content", the entry
            // "Content/css/site.css" becomes "css/site.css" relative to the destination.
            var startIndex = zipFolder.Length + 1;

            var entries =
                zippedData.Where(entry => !entry.IsDirectory && entry.FileName.StartsWith(zipFolder, StringComparison.OrdinalIgnoreCase))
                    .ToList();

            // Each entry is renamed only for extraction and then restored, because
            // SaveDefaultTemplate reads the same archive again for the Scripts folder.
            foreach (var entry in entries)
            {
                var oldFileName = entry.FileName;
                entry.FileName = entry.FileName.Substring(startIndex);
                if (IsInsideFolder(destinationFolder, entry.FileName))
                {
                    entry.Extract(destinationFolder);
                }
                entry.FileName = oldFileName;
            }
        }

        /// <summary>
        /// Clears the destination, then extracts each entry under its own archive path, skipping
        /// any that would land outside the destination.
        /// </summary>
        private void ExtractToFolder(IEnumerable<ZipEntry> zippedData, string destinationFolder)
        {
            if (_fileAccess.FolderExists(destinationFolder))
            {
                _fileAccess.DeleteFolder(destinationFolder, true);
            }

            foreach (var entry in zippedData)
            {
                var oldFileName = entry.FileName;
                if (!IsInsideFolder(destinationFolder, entry.FileName))
                {
                    continue;
                }
                entry.Extract(destinationFolder);
                entry.FileName = oldFileName;
            }
        }

        /// <summary>
        /// The hash is stored against the DLL path, the same path HasDefaultTemplateChanged checks.
        /// It is written even when the archive had no DLL entry.
        /// </summary>
        private void SaveDefaultTemplate(ZipFile zippedData, string templateHash)
        {
            SaveViews(zippedData, _pathProvider.DefaultTemplateDllFile);

            _fileHasher.WriteHash(_pathProvider.DefaultTemplateDllFile, templateHash);

            ExtractFolder(zippedData, _pathProvider.DefaultContentPath, ContentFolder);
            ExtractFolder(zippedData, _pathProvider.DefaultScriptsPath, ScriptsFolder);
        }

        public bool HasDefaultTemplateChanged(string defaultTemplateHash)
        {
            return _fileHasher.IsHashChanged(_pathProvider.DefaultTemplateDllFile, defaultTemplateHash);
        }

        /// <summary>
        /// Named templates keep their hash against the content folder path, the same path
        /// SaveDownloadTemplate writes to; themes follow the same pattern with the theme folder.
        /// </summary>
        public bool HasTemplateChanged(string templateName, string domainId, string templateHash)
        {
            Ensure.ArgumentNotNull(templateHash, "templateHash");
            var path = _pathProvider.TemplateContentPath(domainId, templateName);
            return _fileHasher.IsHashChanged(path, templateHash);
        }

        public bool HasThemeChanged(string themeName, string templateName, string domainId, string themeHash)
        {
            Ensure.ArgumentNotNull(themeHash, "themeHash");
            var path = _pathProvider.ThemeContentPath(domainId, templateName, themeName);
            return _fileHasher.IsHashChanged(path, themeHash);
        }

        /// <summary>
        /// This overload reads the archive from the given stream; the file-path overloads below
        /// open the zip by path inside a using block.
        /// </summary>
        public void SaveDownloadTemplate(string templateName, Stream dataStream, string domainId, string templateHash)
        {
            var zippedData = ZipFile.Read(dataStream);

            if (string.IsNullOrEmpty(templateName))
            {
                SaveDefaultTemplate(zippedData, templateHash);

                return;
            }

            var templatePath = _pathProvider.TemplateContentPath(domainId, templateName);

            ExtractToFolder(zippedData, templatePath);

            _fileHasher.WriteHash(templatePath, templateHash);
        }

        public void SaveDownloadTheme(string templateName, string themeName, Stream dataStream, string domainId, string themeHash)
        {
            var zippedData = ZipFile.Read(dataStream);
            var themePath = _pathProvider.ThemeContentPath(domainId, templateName, themeName);

            ExtractToFolder(zippedData, themePath);

            _fileHasher.WriteHash(themePath, themeHash);
        }

        /// <summary>
        /// Follows the same flow as the stream overload: an empty name routes to the default
        /// template, otherwise the whole archive goes to the template folder and its hash is
        /// recorded there.
        /// </summary>
        public void SaveDownloadTemplate(string templateName, string tempFile, string domainId, string templateHash)
        {
            using (var zippedData = ZipFile.Read(tempFile))
            {
                if (string.IsNullOrEmpty(templateName))
                {
                    SaveDefaultTemplate(zippedData, templateHash);

                    return;
                }

                var templatePath = _pathProvider.TemplateContentPath(domainId, templateName);

                ExtractToFolder(zippedData, templatePath);

                _fileHasher.WriteHash(templatePath, templateHash);
            }
        }

        public void SaveDownloadTheme(string templateName, string themeName, string tempFile, string domainId, string themeHash)
        {
            using (var zippedData = ZipFile.Read(tempFile))
            {
                var themePath = _pathProvider.ThemeContentPath(domainId, templateName, themeName);

                ExtractToFolder(zippedData, themePath);

                _fileHasher.WriteHash(themePath, themeHash);
            }
        }
    }
}

/*
 * Stores downloaded templates and themes on disk and tracks their versions through hashes. A
 * template or theme arrives as a zip stream. Its destination is cleared, the archive is extracted
 * over it, and the supplied hash is written, so later HasTemplateChanged and HasThemeChanged calls
 * compare against that hash. The default template is keyed by its DLL file path, while named
 * templates and themes are keyed by their content folders.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    using TordeRia;
    using TordeRia.DependencyInjection;

    [Binding(typeof(ITemplateWriter))]
    public class TemplateWriter : ITemplateWriter
    {
        private readonly IPathProvider _pathProvider;

        private readonly IFileHasher _fileHasher;

        private readonly IFileAccess _fileAccess;

        public const string ContentFolder = "Content";

        public const string ScriptsFolder = "Scripts";

        public TemplateWriter(IPathProvider pathProvider, IFileHasher fileHasher, IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileHasher, "fileHasher");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");

            this._pathProvider = pathProvider;
            this._fileHasher = fileHasher;
            this._fileAccess = fileAccess;
        }

        /// <summary>
        /// Existence is judged by a stored hash for the default DLL path, not by the DLL file
        /// itself.
        /// </summary>
        public bool ExistsDefaultTemplate()
        {
            return this._fileHasher.ExistsFileHash(this._pathProvider.DefaultTemplateDllFile);
        }

        public bool HasDefaultTemplateChanged(string defaultTemplateHash)
        {
            return this._fileHasher.IsHashChanged(this._pathProvider.DefaultTemplateDllFile, defaultTemplateHash);
        }

        public bool ExistsTemplate(string templateName, string domainId)
        {
            var destinationFolder = this._pathProvider.TemplateContentPath(domainId, templateName);

            return this._fileHasher.ExistsFileHash(destinationFolder);
        }

        /// <summary>
        /// A null hash throws; otherwise the answer comes from comparing it with the hash stored
        /// for the template's content folder.
        /// </summary>
        public bool HasTemplateChanged(string templateName, string domainId, string templateHash)
        {
            Ensure.ArgumentNotNull(templateHash, "templateHash");

            var destinationFolder = this._pathProvider.TemplateContentPath(domainId, templateName);

            return this._fileHasher.IsHashChanged(destinationFolder, templateHash);
        }

        public bool HasThemeChanged(string themeName, string templateName, string domainId, string themeHash)
        {
            Ensure.ArgumentNotNull(themeHash, "themeHash");

            var destinationFolder = this._pathProvider.ThemeContentPath(domainId, templateName, themeName);

            return this._fileHasher.IsHashChanged(destinationFolder, themeHash);
        }

        /// <summary>
        /// Opens the temp file and hands the stream on; the ZipArchive that wraps it in
        /// ExtractZipStream disposes it when the archive is disposed.
        /// </summary>
        public void SaveDownloadTemplate(string templateName, string tempFile, string domainId, string templateHash)
        {
            this.SaveDownloadTemplate(templateName, File.OpenRead(tempFile), domainId, templateHash);
        }

        public void SaveDownloadTemplate(string templateName, Stream dataStream, string domainId, string templateHash)
        {
            // An empty template name means the default template: content goes into the folder that
            // holds the default DLL, and the hash is keyed by the DLL path. A named template uses
            // its content folder for both.
            var destinationFolder = string.IsNullOrEmpty(templateName) ? new FileInfo(this._pathProvider.DefaultTemplateDllFile).DirectoryName
                                        : this._pathProvider.TemplateContentPath(domainId, templateName);
            var hashPath = string.IsNullOrEmpty(templateName) ? this._pathProvider.DefaultTemplateDllFile : destinationFolder;

            // Old content is cleared first so that files dropped from the new version do not
            // remain.
            this.DeleteContent(destinationFolder);

            this.ExtractZipStream(dataStream, templateHash, destinationFolder, hashPath);
        }

        public void SaveDownloadTheme(string templateName, string themeName, string tempFile, string domainId, string themeHash)
        {
            this.SaveDownloadTheme(templateName, themeName, File.OpenRead(tempFile), domainId, themeHash);
        }

        /// <summary>
        /// Unlike a template update, the theme's whole folder is removed before extraction.
        /// </summary>
        public void SaveDownloadTheme(string templateName, string themeName, Stream dataStream, string domainId, string themeHash)
        {
            var destinationFolder = this._pathProvider.ThemeContentPath(domainId, templateName, themeName);

            if (this._fileAccess.FolderExists(destinationFolder))
            {
                this._fileAccess.DeleteFolder(destinationFolder, true);
            }

            this.ExtractZipStream(dataStream, themeHash, destinationFolder, destinationFolder);
        }

        /// <summary>
        /// The hash is written only after extraction finishes, so an extraction that throws records
        /// no new hash.
        /// </summary>
        private void ExtractZipStream(Stream dataStream, string templateHash, string destinationFolder, string hashPath)
        {
            using (var archive = new ZipArchive(dataStream))
            {
                archive.ExtractToDirectoryOverwriting(destinationFolder);
            }

            this._fileHasher.WriteHash(hashPath, templateHash);
        }

        /// <summary>
        /// Deletes the folder's files and every subfolder except one named "themes", compared
        /// without regard to case, so that downloaded themes survive a template update.
        /// </summary>
        private void DeleteContent(string destinationFolder)
        {
            if (this._fileAccess.FolderExists(destinationFolder))
            {
                this._fileAccess.DeleteFiles(this._fileAccess.GetFiles(destinationFolder));
                foreach (var folder in
                    this._fileAccess.GetFolders(destinationFolder)
                        .Where(q => string.Compare(q, "themes", StringComparison.OrdinalIgnoreCase) != 0))
                {
                    this._fileAccess.DeleteFolder(Path.Combine(destinationFolder, folder), true);
                }
            }
        }
    }
}

/*
 * Contract for keeping downloaded templates and themes on disk. It checks whether the default
 * template or a named template exists, and whether a template, theme or the default template
 * differs from a given hash. It saves each download from either a Stream or a temp file path.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    public interface ITemplateWriter
    {
        bool ExistsDefaultTemplate();

        bool HasDefaultTemplateChanged(string defaultTemplateHash);

        bool ExistsTemplate(string templateName, string domainId);

        bool HasTemplateChanged(string templateName, string domainId, string templateHash);

        /// <summary>
        /// HasThemeChanged takes the theme name first, while SaveDownloadTheme takes the template
        /// name first.
        /// </summary>
        bool HasThemeChanged(string themeName, string templateName, string domainId, string themeHash);

        /// <summary>
        /// Each save has a Stream overload and a temp-file-path overload; a null literal in that
        /// position matches both, so it must be cast.
        /// </summary>
        void SaveDownloadTemplate(
            string templateName,
            System.IO.Stream dataStream,
            string domainId,
            string templateHash);

        void SaveDownloadTemplate(
            string templateName,
            string tempFile,
            string domainId,
            string templateHash);

        void SaveDownloadTheme(
            string templateName,
            string themeName,
            System.IO.Stream dataStream,
            string domainId,
            string themeHash);

        void SaveDownloadTheme(
            string templateName,
            string themeName,
            string tempFile,
            string domainId,
            string themeHash);
    }
}

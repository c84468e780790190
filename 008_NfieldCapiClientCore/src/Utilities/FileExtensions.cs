/*
 * Extension constants that include the leading dot. QuickCodeMd5 and PdfMd5 append Md5 to another
 * extension, so Path.GetExtension on such a file yields only .md5.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    public static class FileExtensions
    {
        public const string Zip = ".zip";
        public const string Md5 = ".md5";
        public const string QuickCode = ".qck";
        public const string QuickCodeMd5 = ".qck.md5";
        public const string DefaultCaptureExtension = ".jpg";
        public const string AudioCaptureExtension = ".mpeg4";
        public const string Pdb = ".pdb";
        public const string Rule = ".rule";
        public const string Pdf = ".pdf";
        public const string PdfMd5 = ".pdf.md5";
        public const string Text = ".txt";
    }
}

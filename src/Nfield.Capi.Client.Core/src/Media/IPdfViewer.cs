/*
 * Shows the PDF stored at the given file path.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IPdfViewer
    {
        void DisplayPdf(string path);
    }
}

/*
 * Contract for displaying the PDF file found at a given path.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IPdfViewer
    {
        void DisplayPdf(string path);
    }
}

/*
 * Shows the image stored at the given file path.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IImageViewer
    {
        void DisplayImage(string path);
    }
}

/*
 * Contract for showing the image stored at a given path.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IImageViewer
    {
        void DisplayImage(string path);
    }
}

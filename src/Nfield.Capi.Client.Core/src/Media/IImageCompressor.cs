/*
 * Compresses the image at a path to the given PhotoQuality.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IImageCompressor
    {
        void Compress(string imagePath, PhotoQuality quality);
    }
}

/*
 * Contract for compressing the image at a path to a given PhotoQuality.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IImageCompressor
    {
        void Compress(string imagePath, PhotoQuality quality);
    }
}

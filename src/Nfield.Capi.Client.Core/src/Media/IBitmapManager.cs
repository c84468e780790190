/*
 * Works on bitmaps held as INativeObjectWrapper, which keeps platform types out of these
 * signatures. The DecodeStream overloads add an OutInfo, a bounds-only flag and a sample size.
 * Bitmaps are then compressed to JPEG, scaled, or released through RecycleAndDispose.
 */
using System.IO;
using Nfield.Capi.Client.Core.AndroidWrap;

namespace Nfield.Capi.Client.Core.Media
{
    public interface IBitmapManager
    {
        INativeObjectWrapper DecodeStream(Stream stream);
        INativeObjectWrapper DecodeStream(Stream stream, OutInfo outInfo, bool? inJustDecodeBounds);
        INativeObjectWrapper DecodeStream(Stream stream, OutInfo outInfo, bool? inJustDecodeBounds, int? inSampleSize);
        void CompressToJpeg(INativeObjectWrapper imageWrapper, int integerQuality, Stream stream);
        void RecycleAndDispose(INativeObjectWrapper imageWrapper);
        INativeObjectWrapper CreateScaledBitmap(INativeObjectWrapper bitmap, int width, int height, bool filter);
    }
}

/*
 * Wraps Android bitmap operations behind IBitmapManager and passes images in and out as
 * INativeObjectWrapper objects built by an injected factory. Decoding and scaling produce new
 * wrapped bitmaps that the caller owns and must release through RecycleAndDispose. Compression
 * writes JPEG data to a stream the caller supplies.
 */
namespace Nfield.Capi.Client.Media
{
    using Android.Graphics;
    using TordeRia;
    using Nfield.Capi.Client.Core.AndroidWrap;
    using TordeRia.DependencyInjection;
    using System.IO;
    using System.Diagnostics.CodeAnalysis;
    using Nfield.Capi.Client.Core;
    using Nfield.Capi.Client.Core.Media;

    #region Interfaces

    #endregion

    #region Implementations

    /// <summary>
    /// Registered as a singleton, so one instance is shared. Its only state is the read-only
    /// factory, so calls do not affect one another.
    /// </summary>
    [Binding(typeof(IBitmapManager), Behavior = BindingBehavior.Singleton)]
    public class BitmapManager : IBitmapManager
    {
        private readonly INativeObjectWrapperFactory _nativeObjectWrapperFactory;

        public BitmapManager(INativeObjectWrapperFactory nativeObjectWrapperFactory)
        {
            _nativeObjectWrapperFactory = nativeObjectWrapperFactory;
        }

        public void CompressToJpeg(INativeObjectWrapper imageWrapper, int integerQuality, Stream stream)
        {
            Ensure.ArgumentNotNull(imageWrapper, nameof(imageWrapper));
            Bitmap image = imageWrapper.GetNativeObject<Bitmap>();
            // The quality value goes straight to Bitmap.Compress, which takes 0 to 100, where 100
            // means highest quality.
            image.Compress(Bitmap.CompressFormat.Jpeg, integerQuality, stream);
        }

        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed when calling RecycleAndDispose")]
        public INativeObjectWrapper CreateScaledBitmap(INativeObjectWrapper imageWrapper, int width, int height, bool filter)
        {
            Ensure.ArgumentNotNull(imageWrapper, nameof(imageWrapper));
            Bitmap image = imageWrapper.GetNativeObject<Bitmap>();
            // The source bitmap is left alive, so the caller then holds two bitmaps to release.
            var scaledImage = Bitmap.CreateScaledBitmap(image, width, height, filter);
            return this._nativeObjectWrapperFactory.Create(scaledImage);  //Caller has to dispose manually
        }

        public INativeObjectWrapper DecodeStream(Stream stream)
        {
            // Null options keep BitmapFactory defaults: a full-size decode with no bounds-only
            // mode.
            return DecodeStream(stream, null, null, null);
        }

        public INativeObjectWrapper DecodeStream(Stream stream, OutInfo outInfo, bool? inJustDecodeBounds)
        {
            return DecodeStream(stream, outInfo, inJustDecodeBounds, null);
        }

        public INativeObjectWrapper DecodeStream(Stream stream, OutInfo outInfo, bool? inJustDecodeBounds,
            int? inSampleSize)
        {
            // The options object is disposed when the block ends, so the Out values are copied
            // into outInfo before returning.
            using (var options = new BitmapFactory.Options())
            {
                // When true, BitmapFactory reads only the header and returns no bitmap, so the
                // wrapper holds null while outInfo still gets the size.
                if (inJustDecodeBounds != null)
                    options.InJustDecodeBounds = inJustDecodeBounds.Value;
                // A sample size of 4 decodes every fourth pixel in each direction, so a 4000x3000
                // image yields 1000x750.
                if (inSampleSize != null)
                    options.InSampleSize = inSampleSize.Value;

                INativeObjectWrapper imageWrapper = _nativeObjectWrapperFactory.Create(BitmapFactory.DecodeStream(stream, null, options));
                if (outInfo != null)
                {
                    outInfo.Height = options.OutHeight;
                    outInfo.Width = options.OutWidth;
                    outInfo.MimeType = options.OutMimeType;
                }
                return imageWrapper;
            }
        }

        public void RecycleAndDispose(INativeObjectWrapper imageWrapper)
        {
            Ensure.ArgumentNotNull(imageWrapper, nameof(imageWrapper));
            Bitmap image = imageWrapper.GetNativeObject<Bitmap>();

            // Null-conditional calls handle a wrapper with no bitmap, for example one from a
            // bounds-only decode. Recycle frees the pixel memory before Dispose releases the
            // managed handle.
            image?.Recycle();
            image?.Dispose();
        }
    }
    #endregion
}

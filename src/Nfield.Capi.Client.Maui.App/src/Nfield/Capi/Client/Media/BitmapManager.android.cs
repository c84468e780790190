/*
 * Wraps Android Bitmap operations behind wrapper objects: decoding from a stream, scaling, JPEG
 * compression and freeing. Each method unwraps the native Bitmap from the wrapper it receives, and
 * each new bitmap it makes is handed back inside a new wrapper from the injected factory. Callers
 * own those bitmaps and free them through RecycleAndDispose.
 */
using Android.Graphics;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.AndroidWrap;
using Nfield.Capi.Client.Core.Media;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Nfield.Capi.Client.Media
{
    /// <inheritdoc />
    [Binding(typeof(IBitmapManager), Behavior = BindingBehavior.Singleton)]
    public class BitmapManager : IBitmapManager
    {
        private readonly INativeObjectWrapperFactory _nativeObjectWrapperFactory;

        /// <summary>
        /// Initialize a new instance of the <see cref="BitmapManager"/> class.
        /// </summary>
        /// <param name="nativeObjectWrapperFactory">The native object wrapper factory.</param>
        public BitmapManager(INativeObjectWrapperFactory nativeObjectWrapperFactory)
        {
            _nativeObjectWrapperFactory = nativeObjectWrapperFactory;
        }

        /// <inheritdoc />
        public void CompressToJpeg(INativeObjectWrapper imageWrapper, int integerQuality, Stream stream)
        {
            Ensure.ArgumentNotNull(imageWrapper, nameof(imageWrapper));

            Bitmap bitmap = imageWrapper.GetNativeObject<Bitmap>();
            // Quality is the JPEG quality, 0 to 100 on Android; the bytes are written into the
            // given stream, which is not closed here.
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, integerQuality, stream);
        }

        /// <inheritdoc />
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed when calling RecycleAndDispose")]
        public INativeObjectWrapper CreateScaledBitmap(INativeObjectWrapper imageWrapper, int width, int height, bool filter)
        {
            Ensure.ArgumentNotNull(imageWrapper, nameof(imageWrapper));

            Bitmap bitmap = imageWrapper.GetNativeObject<Bitmap>();
            // The scaled result is wrapped separately, and the caller frees it through
            // RecycleAndDispose.
            return _nativeObjectWrapperFactory.Create(Bitmap.CreateScaledBitmap(bitmap, width, height, filter));
        }

        /// <inheritdoc />
        public INativeObjectWrapper DecodeStream(Stream stream)
        {
            return DecodeStream(stream, null, null, null);
        }

        /// <inheritdoc />
        public INativeObjectWrapper DecodeStream(Stream stream, OutInfo outInfo, bool? inJustDecodeBounds = null)
        {
            return DecodeStream(stream, outInfo, inJustDecodeBounds, null);
        }

        /// <inheritdoc />
        public INativeObjectWrapper DecodeStream(Stream stream, OutInfo outInfo, bool? inJustDecodeBounds, int? inSampleSize)
        {
            using (var decodeOptions = new BitmapFactory.Options())
            {
                // Options are only set when given; otherwise Android's defaults apply. An
                // InSampleSize of 4 decodes a 4000x3000 image as 1000x750.
                if (inJustDecodeBounds.HasValue)
                    decodeOptions.InJustDecodeBounds = inJustDecodeBounds.Value;
                if (inSampleSize.HasValue)
                    decodeOptions.InSampleSize = inSampleSize.Value;

                // With InJustDecodeBounds true, Android returns no bitmap, so the wrapper holds
                // null and only outInfo carries the result.
                INativeObjectWrapper result = _nativeObjectWrapperFactory.Create(BitmapFactory.DecodeStream(stream, null, decodeOptions));

                // The out fields are copied before the using block disposes the options.
                if (outInfo != null)
                {
                    outInfo.Height = decodeOptions.OutHeight;
                    outInfo.Width = decodeOptions.OutWidth;
                    outInfo.MimeType = decodeOptions.OutMimeType;
                }

                return result;
            }
        }

        /// <inheritdoc />
        public void RecycleAndDispose(INativeObjectWrapper imageWrapper)
        {
            Ensure.ArgumentNotNull(imageWrapper, nameof(imageWrapper));

            Bitmap bitmap = imageWrapper.GetNativeObject<Bitmap>();
            // The null checks cover a wrapper holding no bitmap, such as one from a bounds-only
            // decode.
            bitmap?.Recycle();
            bitmap?.Dispose();
        }
    }
}

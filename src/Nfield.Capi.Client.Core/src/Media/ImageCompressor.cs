/*
 * Shrinks a photo on disk to roughly one megapixel and rewrites it in place as JPEG, using the
 * quality level's JPEG setting. Compress runs a fixed sequence. It reads only the dimensions, then
 * derives a per-side scale and a power-of-two sample size. It then decodes the image, either
 * sampled and then scaled or at full size, and finally writes the bitmap back over the same path.
 * Each native bitmap made along the way goes back to the bitmap manager for recycling once it is
 * no longer needed; the last one is recycled right after the JPEG is written.
 */
using Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using TordeRia;
using Nfield.Capi.Client.Core.AndroidWrap;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using Math = System.Math;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IImageCompressor))]
    internal class ImageCompressor : IImageCompressor
    {
        private readonly ILogger _log;
        private readonly IBitmapManager _bitmapManager;
        
        public ImageCompressor
        (
            ILogger log,
            IBitmapManager bitmapManager)
        {
            _log = log.ForContext(GetType());
            _bitmapManager = bitmapManager;
        }

        /// <summary>
        /// Original quality returns before the file is opened, so the file is left untouched. Every
        /// other level rewrites the file as JPEG, even when no resizing is needed.
        /// </summary>
        public void Compress(string imagePath, PhotoQuality quality)
        {
            if (quality == PhotoQuality.Original) // no need to compress
                return;

            _log.Debug(FormattableString.Invariant($"Compressing image {imagePath} with quality {quality}."));

            var imageSize = GetImageResolution(imagePath);
            var resizeResult = CalculateSamplingAndResizingParameters(imageSize);
            INativeObjectWrapper bitmapWrapper = PrepareImageForCompression(imagePath, resizeResult);
            CompressToFile(imagePath, bitmapWrapper, quality);
        }

        private Size GetImageResolution(string filePath)
        {
            var parameters = new OutInfo();
            int width, height;
            using (var file = File.OpenRead(filePath))
            {
                // This decode is used only for the OutInfo it fills; its return value is
                // discarded, and the stream is closed before the sizes are read.
                _bitmapManager.DecodeStream(file, parameters, true);
            }

            width = parameters.Width;
            height = parameters.Height;
            _log.Debug("Original image dimensions: {0}. MimeType: {1}.", FormatDimensions(width, height), parameters.MimeType);
            return new Size(width, height);
        }
        
        private struct Size
        {
            public int Width { get; }
            public int Height { get; }
            public Size(int width, int height) : this()
            {
                Width = width;
                Height = height;
            }
        }

        /// <summary>
        /// Worked example: 4000x3000 is 12 megapixels, so the per-side scale is sqrt(12) ≈ 3.464
        /// and the sample size is 2. The target is 4000/3.464 ≈ 1155 by 3000/3.464 = 866, about 1.0
        /// megapixel. An image already under one megapixel gets a scale below 1, so w and h come
        /// out larger than the original, but sample size 0 means they are never applied.
        /// </summary>
        private ResizeResult CalculateSamplingAndResizingParameters(Size originalSize)
        {
            const int targetMegapixels = 1;
            var singleDimensionScale = CalculateSingleDimensionScaleFactor(originalSize, targetMegapixels);
            var sampleSize = CalculateSampleSize(singleDimensionScale);
            var w = originalSize.Width/singleDimensionScale;
            var h = originalSize.Height/singleDimensionScale;
            var result = new ResizeResult(sampleSize, w , h );
            _log.Debug("Single dimension scale: {0}. Sample size: {1}. Scaled dimensions: {2}.", singleDimensionScale, result.SampleSize, FormatDimensions(result.ScaledSize.Width, result.ScaledSize.Height));
            return result;
        }

        private struct ResizeResult
        {
            public int SampleSize { get; }
            /// <summary>
            /// Sample size 1 still counts, so images from one up to four megapixels are decoded at
            /// full size and then scaled; only 0 skips both steps.
            /// </summary>
            public bool NeedsDownSampling => SampleSize >= 1;
            public Size ScaledSize { get; }

            public ResizeResult(int sampleSize, double scaledWidth, double scaledHeight)
                : this()
            {
                SampleSize = sampleSize;
                ScaledSize =
                    new Size(
                        (int) Math.Round(scaledWidth),
                        (int) Math.Round(scaledHeight));
            }
        }

        private double CalculateSingleDimensionScaleFactor(Size originalSize, int targetMegapixels)
        {
            var megapixels = CalculateMegapixels(originalSize.Width, originalSize.Height);
            // The square root is taken because the pixel count grows with the square of each side.
            // Example: 800x600 is 0.48 megapixels, which gives a per-side scale of about 0.693 and
            // so no downsampling.
            var currentScale = (float) megapixels / targetMegapixels;
            var singleDimensionScale = Math.Sqrt(currentScale);
            _log.Debug("Scale factor to sample image size 'slightly' above {0} megapixel(s) is {1:0.00}; this means we scale every dimension by: {2:0.000}.", targetMegapixels, currentScale, singleDimensionScale);
            return singleDimensionScale;
        }

        /// <summary>
        /// Below 1 means no downsampling. From 1 up to 2 gives 1, a full-size decode that is then
        /// scaled down. From 2 upward it gives the largest power of two not above the scale, so
        /// sampling never shrinks below the scaled size.
        /// </summary>
        private static int CalculateSampleSize(double singleDimensionScale)
        {
            if (singleDimensionScale < 1)
                return 0;

            if (singleDimensionScale < 2)
                return 1;

            return CalculateBiggestPowerOfTwoIn(singleDimensionScale);
        }
        
        private static int CalculateBiggestPowerOfTwoIn(double value)
        {
            if (value < 2)
                return 0;

            // The floor of the base-2 logarithm picks the exponent. For 3.464, the log is 1.79,
            // the exponent 1 and the result 2; for 5.0, the log is 2.32, the exponent 2 and the
            // result 4.
            var exponent = (int) Math.Floor(Math.Log(value, 2));
            return (int) Math.Pow(2, exponent);
        }
        
        private INativeObjectWrapper PrepareImageForCompression(string filePath, ResizeResult parameters)
        {
            if (parameters.NeedsDownSampling)
            {
                // The sampled bitmap is handed to ScaleImage, which takes it over and releases it
                // once a different, scaled bitmap comes back.
                var downSampledImage =  DownSampleImage(filePath, parameters);
                return ScaleImage(downSampledImage, parameters);
            }
            else
            {
                _log.Debug("Original image does not need downsampling nor scaling.");
                return ReadFullImage(filePath);
            }
        }

        private INativeObjectWrapper ReadFullImage(string filePath)
        {
            using (var file = File.OpenRead(filePath))
            {
                return _bitmapManager.DecodeStream(file);
            }
        }

        private INativeObjectWrapper ScaleImage(INativeObjectWrapper bitmapWrapper, ResizeResult resizeResult)
        {
            var scaledWidth = resizeResult.ScaledSize.Width;
            var scaledHeight = resizeResult.ScaledSize.Height;
            
            _log.Debug(FormattableString.Invariant($"Scaling image to {FormatDimensions(scaledWidth, scaledHeight)}"));

            var scaledBitmapWrapper = _bitmapManager.CreateScaledBitmap(bitmapWrapper, scaledWidth, scaledHeight, true);
            // CreateScaledBitmap may hand back the same wrapper, so the source is recycled only
            // when it is a distinct object; the bitmap returned to the caller is never disposed
            // here.
            if (bitmapWrapper != scaledBitmapWrapper) 
                _bitmapManager.RecycleAndDispose(bitmapWrapper);
            return scaledBitmapWrapper;
        }

        private INativeObjectWrapper DownSampleImage(string fileName, ResizeResult resizeResult)
        {
            using (var file = File.OpenRead(fileName))
            {
                var parameters = new OutInfo();
                var result = _bitmapManager.DecodeStream(file, parameters, false, resizeResult.SampleSize);
                _log.Debug(FormattableString.Invariant($"Downsampled image dimensions: {FormatDimensions(parameters.Width, parameters.Height)}"));
                return result;
            }
        }

        private void CompressToFile(string filePath, INativeObjectWrapper imageWrapper, PhotoQuality quality)
        {
            var jpegQuality = quality.JpegQuality;
            _log.Debug("Compressing bitmap image to jpeg format with quality {0} (={1}).", quality, jpegQuality);
            // File.Create truncates the original, so the source image is replaced. The bitmap was
            // fully decoded earlier, so nothing still reads from the file, and recycling follows
            // only after the output stream is closed.
            using (var file = File.Create(filePath))
            {
                _bitmapManager.CompressToJpeg(imageWrapper, jpegQuality, file);
            }
            _bitmapManager.RecycleAndDispose(imageWrapper);
        }
        
        private static string FormatDimensions(int width, int height)
        {
            var megapixels = CalculateMegapixels(width, height);
            return "W{0}x{1}H; Megapixels: {2:0.00}.".FormatInvariant(width, height, megapixels);
        }

        /// <summary>
        /// Width times height is divided by one million; for example, 1155x866 gives 1.00023.
        /// </summary>
        private static double CalculateMegapixels(int width, int height)
        {
            var mega = Math.Pow(10, 6);
            return width*height/mega;
        }
    }
}

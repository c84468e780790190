using System;
using Android.Graphics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IImageCompressor))]
    internal class AndroidImageCompressor : IImageCompressor
    {
        private readonly ILogger _log;

        public AndroidImageCompressor(ILogger log)
        {
            _log = log.ForContext(GetType());
        }

        public void Compress(string imagePath, PhotoQuality quality)
        {
            // Original quality keeps the file untouched: no decoding and no re-encoding.
            if (quality == PhotoQuality.Original)
            {
                return;
            }

            _log.Information("Compressing image {0} with quality {1}.", imagePath, quality);

            // Steps run in order: read bounds only, choose a power-of-two sample size and exact
            // target size, decode and scale, then overwrite the same path as JPEG.
            var originalSize = GetImageResolution(imagePath);
            var resizeResult = CalculateSamplingAndResizingParameters(originalSize);
            var image = PrepareImageForCompression(imagePath, resizeResult);
            CompressToFile(imagePath, image, quality);
        }

        private Size GetImageResolution(string filePath)
        {
            using (var options = new BitmapFactory.Options())
            {
                // Bounds-only decoding fills width, height and MIME type without allocating pixel
                // memory.
                options.InJustDecodeBounds = true;
                using (var stream = File.OpenRead(filePath))
                {
                    BitmapFactory.DecodeStream(stream, null, options);
                }

                var width = options.OutWidth;
                var height = options.OutHeight;

                _log.Information("Original image dimensions: {0}. MimeType: {1}.", FormatDimensions(width, height), options.OutMimeType);

                return new Size(width, height);
            }
        }

        private ResizeResult CalculateSamplingAndResizingParameters(Size originalSize)
        {
            const int TargetMegapixels = 1;

            // Area scales with the square, so the per-side factor is the square root; e.g.
            // 4000x3000 = 12 MP gives sqrt(12) ≈ 3.46, so about 1155x866.
            var scaleDownFactor = CalculateSingleDimensionScaleFactor(originalSize, TargetMegapixels);
            var sampleSize = CalculateSampleSize(scaleDownFactor);
            var scaledWidth = originalSize.Width / scaleDownFactor;
            var scaledHeight = originalSize.Height / scaleDownFactor;
            
            var parameters = new ResizeResult(sampleSize, scaledWidth, scaledHeight);

            _log.Information(
                "Single dimension scale: {0}. Sample size: {1}. Scaled dimensions: {2}.",
                scaleDownFactor,
                parameters.SampleSize,
                FormatDimensions(parameters.ScaledSize.Width, parameters.ScaledSize.Height));
            return parameters;
        }

        private double CalculateSingleDimensionScaleFactor(Size originalSize, int targetMegapixels)
        {
            var megapixels = (float)CalculateMegapixels(originalSize.Width, originalSize.Height);
            var totalFactorToScale = megapixels / targetMegapixels;
            var singleDimensionScale = Math.Sqrt(totalFactorToScale);

            _log.Information(
                "Scale factor to sample image size 'slightly' above {0} megapixel(s) is {1:0.00}; this means we scale every dimension by: {2:0.000}.",
                targetMegapixels,
                totalFactorToScale,
                singleDimensionScale);
            return singleDimensionScale;
        }

        private static int CalculateSampleSize(double singleDimensionScale)
        {
            // Images already at or under one megapixel give 0, so NeedsDownSampling is false and
            // the image is only re-encoded at full size.
            if (singleDimensionScale < 1)
            {
                return 0;
            }
            // Between 1x and 2x the decoder keeps full size, and scaling then brings it down to
            // the target size.
            if (singleDimensionScale < 2)
            {
                return 1;
            }
            // The sample size is never more than the scale factor, so the decoded image stays at
            // least as large as the target; e.g. 3.46 gives 2.
            return CalculateBiggestPowerOfTwoIn(singleDimensionScale);
        }

        private static int CalculateBiggestPowerOfTwoIn(double value)
        {
            if (value < 2)
            {
                return 0;
            }
            var exponent = (int)Math.Floor(Math.Log(value, 2));
            return (int)Math.Pow(2, exponent);
        }

        private Bitmap PrepareImageForCompression(string filePath, ResizeResult parameters)
        {
            // Sampling on decode keeps memory low; the exact scale to the target comes afterwards.
            if (parameters.NeedsDownSampling)
            {
                var downsampledImage = DownSampleImage(filePath, parameters);
                return ScaleImage(downsampledImage, parameters);
            }

            _log.Information("Original image does not need downsampling nor scaling.");
            return ReadFullImage(filePath);
        }

        private static Bitmap ReadFullImage(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return BitmapFactory.DecodeStream(stream);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Caller is responsible for disposing returned bitmap.")]
        private Bitmap ScaleImage(Bitmap bitmap, ResizeResult resizeResult)
        {
            var width = resizeResult.ScaledSize.Width;
            var height = resizeResult.ScaledSize.Height;
            _log.Information("Scaling image to {0}", FormatDimensions(width, height));
            var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, width, height, true);
            // CreateScaledBitmap may return the same bitmap; recycling it then would destroy the
            // result.
            if (bitmap != resizedBitmap)
            {
                bitmap.Recycle();
                bitmap.Dispose();
            }

            return resizedBitmap;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Caller is responsible for disposing returned bitmap.")]
        private Bitmap DownSampleImage(string fileName, ResizeResult resizeResult)
        {
            using (var options = new BitmapFactory.Options())
            {
                options.InJustDecodeBounds = false;
                options.InSampleSize = resizeResult.SampleSize;

                using (var stream = File.OpenRead(fileName))
                {
                    var image = BitmapFactory.DecodeStream(stream, null, options);
                    _log.Information("Downsampled image dimensions: {0}", FormatDimensions(options.OutWidth, options.OutHeight));
                    return image;
                }
            }
        }

        private void CompressToFile(string filePath, Bitmap image, PhotoQuality quality)
        {
            var compressQuality = quality.JpegQuality;
            _log.Information("Compressing bitmap image to jpeg format with quality {0} (={1}).", quality, compressQuality);

            // File.Create truncates the source, so the bitmap must be fully decoded before this
            // point; a failure here leaves the photo lost.
            using (FileStream stream = File.Create(filePath))
            {
                image.Compress( Bitmap.CompressFormat.Jpeg, compressQuality, stream);
            }

            image.Recycle();
            image.Dispose();
        }

        private struct Size
        {
            public int Width { get; }
            public int Height { get; }

            public Size(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }

        private struct ResizeResult
        {
            public int SampleSize { get; }
            /// <summary>
            /// A sample size of 1 decodes at full size and is still scaled to the target size.
            /// </summary>
            public bool NeedsDownSampling => SampleSize >= 1;
            public Size ScaledSize { get; }

            public ResizeResult(int sampleSize, double scaledWidth, double scaledHeight)
            {
                SampleSize = sampleSize;
                ScaledSize = new Size((int)Math.Round(scaledWidth), (int)Math.Round(scaledHeight));
            }
        }

        private static string FormatDimensions(int width, int height)
        {
            var megapixels = CalculateMegapixels(width, height);
            return "W{0}x{1}H; Megapixels: {2:0.00}.".FormatInvariant(width, height, megapixels);
        }

        private static double CalculateMegapixels(int width, int height)
        {
            var megaFactor = Math.Pow(10, 6);
            // Example: 4000 x 3000 / 10^6 = 12.0 MP. The int product overflows above about 2.1
            // billion pixels.
            return width * height / megaFactor;
        }
    }
}

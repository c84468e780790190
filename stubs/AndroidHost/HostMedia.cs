// Stands in for what Android does when the app opens a file or takes a screenshot through MAUI
// Essentials: a plain device has no viewer app, so Launcher logs the VIEW request to the device's
// log (as the device does with other system screens) and reports a file opened when it exists;
// Screenshot draws the screen as the host shows it (its text) into a picture.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using SkiaSharp;

namespace AndroidHost
{
    internal sealed class HostLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri) => View(uri.ToString(), true);

        public Task<bool> OpenAsync(OpenFileRequest request) => View(request.File.FullPath, File.Exists(request.File.FullPath));

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

        private static Task<bool> View(string data, bool opened)
        {
            Android.Util.Log.Info("ActivityManager", $"START action=android.intent.action.VIEW data={data}{(opened ? string.Empty : " (not found)")}");
            return Task.FromResult(opened);
        }
    }

    internal sealed class HostScreenshot : IScreenshot
    {
        private readonly Screen _screen;
        private readonly MainLooper _looper;

        public HostScreenshot(Screen screen, MainLooper looper)
        {
            _screen = screen;
            _looper = looper;
        }

        public bool IsCaptureSupported => true;

        public async Task<IScreenshotResult> CaptureAsync()
        {
            var text = _looper.IsMainThread ? _screen.Render() : await _looper.Run(_screen.Render).ConfigureAwait(false);
            return new Result(text.Split('\n'));
        }

        private sealed class Result : IScreenshotResult
        {
            private const int LineHeight = 20;
            private readonly string[] _lines;

            public Result(string[] lines) => _lines = lines;

            public int Width => HostDeviceDisplay.Width;

            public int Height => Math.Max(1, _lines.Length) * LineHeight + LineHeight;

            public async Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100)
            {
                var stream = new MemoryStream();
                await CopyToAsync(stream, format, quality).ConfigureAwait(false);
                stream.Position = 0;
                return stream;
            }

            public Task CopyToAsync(Stream destination, ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100)
            {
                using var bitmap = new SKBitmap(Width, Height);
                using (var canvas = new SKCanvas(bitmap))
                using (var font = new SKFont(SKTypeface.Default, 14))
                using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true })
                {
                    canvas.Clear(SKColors.White);
                    for (var i = 0; i < _lines.Length; i++)
                    {
                        canvas.DrawText(_lines[i].TrimEnd('\r'), 8, (i + 1) * LineHeight, font, paint);
                    }
                }
                using var data = bitmap.Encode(format == ScreenshotFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality);
                data.SaveTo(destination);
                return Task.CompletedTask;
            }
        }
    }
}

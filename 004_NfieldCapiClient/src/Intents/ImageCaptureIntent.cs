/*
 * Builds an Android image-capture intent and lets callers name the file where the captured photo
 * should be written.
 */
namespace Nfield.Capi.Client.Intents
{
    using Android.Content;
    using Android.Net;
    using Android.Provider;

    using Nfield.Capi.Client.Core.Android;

    using System.Diagnostics.CodeAnalysis;

    using Nfield.Capi.Client.Core.Extensions;

    using TordeRia.DependencyInjection;

    [Binding(typeof(IImageCaptureIntent))]
    public class ImageCaptureIntent : IntentWrapper, IImageCaptureIntent
    {
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public ImageCaptureIntent()
            : base(new Intent(MediaStore.ActionImageCapture))
        {
        }

        public void PutMedia(string path)
        {
            // Passes the path as a file Uri in the MediaStore output extra; the Java File is
            // disposed once the Uri is built.
            using (var file = new Java.IO.File(path))
            {
                Intent.PutExtra(MediaStore.ExtraOutput, Uri.FromFile(file));
            }
        }
    }
}

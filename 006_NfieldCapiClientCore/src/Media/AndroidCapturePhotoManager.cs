/*
 * Takes a photo through an external capture activity and reports the result to the web UI by
 * running a script. CapturePhoto prepares a temporary file in the public Pictures directory,
 * records the destination and starts the capture intent with request code 2. OnPhotoCaptured then
 * copies or discards the image, clears the state and calls
 * NFIELD.CLIENT.MediaRecorder.mediaCaptured with the file name, or with an empty string if the
 * capture was not successful. The two path fields carry state from CapturePhoto to that callback.
 */
namespace Nfield.Capi.Client.Core.Media
{
    using System.Globalization;
    using System.IO;
    using global::Android.App;
    using global::Android.Util;
    using TordeRia.DependencyInjection;
    using Android;
    using Plugins;
    using UI;

    [Binding(typeof(ICapturePhotoManager))]
    internal class AndroidCapturePhotoManager : ICapturePhotoManager
    {
        private const int CaptureMediaRequestCode = 2;

        private string _tempPath;

        private string _mediaDestinationFilePath;
        private readonly IEvaluatePlugin _evalPlugin;
        private readonly IActivityStarter _activityStarter;

        public AndroidCapturePhotoManager(IEvaluatePlugin evalPlugin, IActivityStarter activityStarter)
        {
            _evalPlugin = evalPlugin;
            _activityStarter = activityStarter;
        }

        private void InvokeCallback(string methodName, string parameters)
        {
            // For method "MediaRecorder.mediaCaptured" and parameters "'p1.jpg'", this builds
            // NFIELD.CLIENT.MediaRecorder.mediaCaptured('p1.jpg');
            var script = string.Format(
                CultureInfo.InvariantCulture,
                "NFIELD.CLIENT.{0}({1});",
                methodName,
                parameters);

            _evalPlugin.ExecuteScript(script);
        }

        public void CapturePhoto(string mediaDestinationFilePath)
        {
            Java.IO.File pictures = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryPictures);
        
            // Makes sure the directory exists before the capture activity tries to write the file
            // there.
            pictures.Mkdirs();
            
            // The name is fixed, so every capture reuses the same temporary file.
            _tempPath = Path.Combine(pictures.Path, "capture.jpg");

            Log.Debug("capture media temp path {0}", _tempPath);

            IImageCaptureIntent intent = DependencyResolverProvider.Current.Resolve<IImageCaptureIntent>();
            _mediaDestinationFilePath = mediaDestinationFilePath;
            
            // Tells the capture activity where to write the image.
            intent.PutMedia(_tempPath);

            _activityStarter.StartActivity(intent, CaptureMediaRequestCode, OnPhotoCaptured);
        }

        private void OnPhotoCaptured(Result resultCode, IIntent data)
        {
            // The copy has to happen before the fields are cleared, because it reads both paths.
            var path = this.CopyCapturedMediaFile(resultCode);
            _tempPath = null;
            _mediaDestinationFilePath = null;
            this.InvokeCallback("MediaRecorder.mediaCaptured", string.Format(CultureInfo.InvariantCulture, "'{0}'", path));
        }

        private string CopyCapturedMediaFile(Result resultCode)
        {
            // On Ok, any existing destination file is overwritten; otherwise the destination is
            // deleted. System.IO.File.Delete does not throw if the file is absent, and the
            // temporary file is removed in both cases.
            if (resultCode == Result.Ok)
            {
                System.IO.File.Copy(
                    _tempPath,
                    _mediaDestinationFilePath,
                    true);
            }
            else
            {
                System.IO.File.Delete(_mediaDestinationFilePath);
            }

            System.IO.File.Delete(_tempPath);

            // Only the file name is returned, so a destination of /data/x/p1.jpg gives "p1.jpg".
            return resultCode == Result.Ok ? Path.GetFileName(_mediaDestinationFilePath) : string.Empty;
        }
    }
}

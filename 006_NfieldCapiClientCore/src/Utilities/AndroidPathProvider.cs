/*
 * Supplies Android locations to the shared path logic: the application's own external files
 * directory serves as the root, and the public Pictures directory holds images.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    using global::Android.App;
    using global::Android.OS;
    using Java.IO;
    using TordeRia.DependencyInjection;
    using Serilog;

    [Binding(typeof(IPathProvider))]
    public class AndroidPathProvider : PathProvider
    {
        public AndroidPathProvider(ILogger log)
            : base(log)
        {
        }

        protected override string GetRootPath()
        {
            return Application.Context.GetExternalFilesDir(null).Path;
        }

        protected override string GetPublicImagesPath()
        {
            File mediaStorageDir = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures);
            // Creates the directory if it is missing. The result of Mkdirs is ignored, so the path
            // is returned even when creation fails.
            mediaStorageDir.Mkdirs();
            return mediaStorageDir.Path;
        }
    }
}

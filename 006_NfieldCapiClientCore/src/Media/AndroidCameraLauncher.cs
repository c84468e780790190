using System;
using Android.App;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Android;
using Nfield.Capi.Client.Core.UI;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(ICameraLauncher), Behavior = BindingBehavior.Singleton)]
    public class AndroidCameraLauncher : ICameraLauncher
    {
        private readonly IActivityStarter _activityStarter;
        private Action<bool> _onPhotoCaptured;

        public AndroidCameraLauncher(IActivityStarter activityStarter)
        {
            Ensure.ArgumentNotNull(activityStarter, "activityStarter");
            _activityStarter = activityStarter;
        }

        public void Launch(string path, Action<bool> onPhotoCaptured)
        {
            // Only one callback is held; a second Launch before the first returns replaces it.
            _onPhotoCaptured = onPhotoCaptured;

            var intent = DependencyResolverProvider.Current.Resolve<IImageCaptureIntent>();
            intent.PutMedia(path);
            // Request code 2 ties the camera result back to this launcher.
            _activityStarter.StartActivity(intent, 2, OnPhotoCaptured);
        }

        private void OnPhotoCaptured(Result result, IIntent intent)
        {
            // Any result other than Ok, including cancel, reports false.
            _onPhotoCaptured((int) result == (int) global::Android.App.Result.Ok);
        }
    }
}

/*
 * Opens the camera to save to a path and passes a bool to the callback when done.
 */
using System;

namespace Nfield.Capi.Client.Core.Media
{
    public interface ICameraLauncher
    {
        void Launch(string path, Action<bool> onPhotoCaptured);
    }
}

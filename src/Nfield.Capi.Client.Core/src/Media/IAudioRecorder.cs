/*
 * Records to a file for up to maxDuration, taking a callback to run when recording stops.
 */
using System;

namespace Nfield.Capi.Client.Core.Media
{
    public interface IAudioRecorder
    {
        void Start(string filePath, int maxDuration, Action recordingStopped);
        void StopRecording();
        bool IsRecording { get; }
        void Release();
    }
}

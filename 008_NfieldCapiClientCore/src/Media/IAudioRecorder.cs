/*
 * Records to a file up to a maximum duration, calling back when recording stops, and can be
 * released.
 */
using System;

namespace Nfield.Capi.Client.Core.Media
{
    public interface IAudioRecorder
    {
        void Start( string filePath, int maxDuration, Action recordingStopped );
        void StopRecording();
        bool IsRecording { get; }
        void Release();
    }
}

/*
 * Plays a file, calling back when playback stops, and can be stopped or released.
 */
using System;

namespace Nfield.Capi.Client.Core.Media
{
    public interface IAudioPlayer
    {
        void Play( string filePath, Action playbackStopped );
        void StopPlaying();
        bool IsPlaying { get; }
        void Release();
    }
}

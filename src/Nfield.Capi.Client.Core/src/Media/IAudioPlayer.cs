/*
 * Plays a file and takes a callback to run when playback stops.
 */
using System;

namespace Nfield.Capi.Client.Core.Media
{
    public interface IAudioPlayer
    {
        void Play(string filePath, Action playbackStopped);
        void StopPlaying();
        bool IsPlaying { get; }
        void Release();
    }
}

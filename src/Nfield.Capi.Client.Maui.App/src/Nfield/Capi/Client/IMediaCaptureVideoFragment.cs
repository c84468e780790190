/*
 * Contract for a video capture fragment. It returns the concrete MediaCaptureVideoFragment and
 * accepts an IVideoCaptureEventListener. It mirrors the fragment's view-creation, resume and pause
 * callbacks, and adds start, stop, pause and resume of recording.
 */
using Android.OS;
using Android.Views;
using Nfield.Capi.Client.UI.VideoView;
using View = Android.Views.View;

namespace Nfield.Capi.Client
{
    public interface IMediaCaptureVideoFragment
    {
        MediaCaptureVideoFragment GetFragment();
        void SetVideoCaptureEventListener(IVideoCaptureEventListener videoCaptureEventListener);
        View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState);
        void OnViewCreated(View view, Bundle savedInstanceState);
        void OnResume();
        void OnPause();
        void StartRecordingVideo();
        void StopRecordingVideo();
        void PauseRecordingVideo();
        void ResumeRecordingVideo();
    }
}

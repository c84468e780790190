/*
 * Contract for a media playback fragment. It returns the concrete MediaPlayFragment and accepts an
 * ICustomVideoViewEventListener. It mirrors only the view-creation and resume callbacks.
 */
using Android.OS;
using Android.Views;
using Nfield.Capi.Client.UI.VideoView;
using View = Android.Views.View;

namespace Nfield.Capi.Client
{
    public interface IMediaPlayFragment
    {
        MediaPlayFragment GetFragment();
        void SetCustomVideoViewEventListener(ICustomVideoViewEventListener customVideoViewEventListener);
        View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState);
        void OnViewCreated(View view, Bundle savedInstanceState);
        void OnResume();
    }
}

/*
 * Init receives a MediaCommandParameter, and the three start calls each return a bool. MediaEnded
 * and AlignmentEnded receive notice of completion.
 */
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Media
{
    public interface IMediaManager
    {
        void Init(MediaCommandParameter mediaInfo);
        bool Start();
        bool StartAlignment();
        bool StartWithCapture();

        int GetMediaDuration();
        void MediaEnded(string captureMediaPath);
        void AlignmentEnded();
    }
}

/*
 * Drives media playback, video capture and camera alignment by handing a stored
 * MediaCommandParameter to platform activities. It reports completion back to the page by running
 * NFIELD.CLIENT script calls through the evaluate plugin. It is bound as a singleton, so Init
 * replaces the one shared _mediaInfo that the Start methods and GetMediaDuration read, and each
 * call uses whatever parameter was set last. The playback and capture methods check each
 * comma-separated file name's mime type before launching, and all three Start methods return false
 * instead of throwing when a step fails.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using System;
using System.Globalization;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

namespace Nfield.Capi.Client.Core.Media
{

    [Binding(typeof(IMediaManager), Behavior = BindingBehavior.Singleton)]
    internal class MediaManager : IMediaManager
    {
        private readonly ILogger _log;
        private readonly IEnvironmentFuncs _environmentFuncs;
        private readonly IEnvironmentInfo _environmentInfo;
        private readonly IEvaluatePlugin _evalPlugin;
        private readonly IPathProvider _pathProvider;
        private readonly IActivityStarter _activityStarter;

        /// <summary>
        /// This stays null until Init runs. A Start method called before that fails inside its try
        /// and returns false, while GetMediaDuration throws.
        /// </summary>
        private MediaCommandParameter _mediaInfo;
        private const string StringMimetypeAudio = "audio/";
        private const string StringMimetypeVideo = "video/";

        public MediaManager(
            ILogger log,
            IEnvironmentFuncs environmentFuncs,
            IEnvironmentInfo environmentInfo,
            IActivityStarter activityStarter,
            IEvaluatePlugin evalPlugin,
            IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
            Ensure.ArgumentNotNull(evalPlugin, "evalPlugin");
            Ensure.ArgumentNotNull(activityStarter, "activityStarter");
            Ensure.ArgumentNotNull(environmentInfo, "environmentInfo");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");

            _pathProvider = pathProvider;
            _environmentFuncs = environmentFuncs;
            _environmentInfo = environmentInfo;
            _evalPlugin = evalPlugin;
            _log = log.ForContext(GetType());
            _activityStarter = activityStarter;
        }

        public void Init(MediaCommandParameter mediaInfo)
        {
            Ensure.ArgumentNotNull(mediaInfo, "mediaInfo");
            _mediaInfo = mediaInfo;
        }

        public bool Start()
        {
            try
            {
                // Playback accepts files whose mime types start with "video/" or "audio/". A list
                // such as "intro.mp4,voice.mp3" passes when each part's mime type starts with one
                // of them.
                if (ValidateMimeTypes(new[] {StringMimetypeVideo, StringMimetypeAudio}, _mediaInfo.FileName))
                {
                    _environmentFuncs.OpenMediaPlayer(_mediaInfo, _pathProvider.SurveyImagesPath);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // The bare catch turns any failure, including a null FileName, into false without
                // logging.
                return false;
            }
        }

        public bool StartWithCapture()
        {
            try
            {
                // Capture accepts the "video/" prefix only, so any file whose mime type starts
                // with "audio/" makes it return false.
                if (ValidateMimeTypes(new[] { StringMimetypeVideo }, _mediaInfo.FileName))
                {
                    // The capture target path is keyed by survey, interview and question; the
                    // player activity adds the recording's extension.
                    var path = _pathProvider.GetPathForCapturedMediaFile(_mediaInfo.SurveyId,
                                                            _mediaInfo.InterviewId,
                                                            _mediaInfo.QuestionId,
                                                            null);
                    _environmentFuncs.OpenVideoWithRecorder(_mediaInfo, _pathProvider.SurveyImagesPath, path);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool StartAlignment()
        {
            try
            {
                _log.Debug("EnvironmentFuncs", "Opening Camera Alignment");
                var extrasBundle = new Dictionary<string, object>();
                // Extras go to the media player activity under these keys. MediaMode and the two
                // camera alignment values are passed as ints.
                extrasBundle.Add("MediaMode", (Int32) MediaMode.Alignment);
                extrasBundle.Add("page_orientation", ParseOrientation());
                extrasBundle.Add("camera_horizontal_position", (int) _mediaInfo.CameraAlignmentHorizontal);
                extrasBundle.Add("camera_vertical_position", (int) _mediaInfo.CameraAlignmentVertical);
                extrasBundle.Add("camera_frame_size", _mediaInfo.CameraFrameSize);
                extrasBundle.Add("camera_frame_margin", _mediaInfo.CameraFrameMargin);
                extrasBundle.Add("camera_background", _mediaInfo.CameraBackgroundColor);
                // The overlay image resolves under the survey's folder in SurveyImagesPath;
                // without one, the key is still added with a null value.
                extrasBundle.Add("camera_frame_overlay",
                    _mediaInfo.CameraOverlayImage != null
                        ? Path.Combine(_pathProvider.SurveyImagesPath, _mediaInfo.SurveyId, _mediaInfo.CameraOverlayImage)
                        : null);
                extrasBundle.Add("next_button_text", _mediaInfo.NextButtonText);
                extrasBundle.Add("next_button_background_color", _mediaInfo.NextButtonBackgroundColor);
                extrasBundle.Add("next_button_foreground_color", _mediaInfo.NextButtonForegroundColor);
                extrasBundle.Add("next_button_width", _mediaInfo.NextButtonWidth);

                _log.Debug("EnvironmentFuncs",
                    $"Starting Activity For Result intent:{_environmentFuncs.MediaPlayerActivityType}");
                _activityStarter.StartActivity(_environmentFuncs.MediaPlayerActivityType, extrasBundle,
                    IntentRequestCode.AlignCameraIntent);
                return true;
            }
            catch (Exception e)
            {
                // Unlike the other Start methods, this one logs the exception before returning
                // false.
                _log.Error(e, "Error starting alignment");
                return false;
            }
        }

        private int ParseOrientation()
        {
            // Only "LANDSCAPE", in any letter case, maps to LandscapeMode; every other value maps
            // to PortraitMode. A null orientation throws here and is caught in StartAlignment.
            var lest =  _mediaInfo.PageOrientation.Equals("LANDSCAPE", StringComparison.OrdinalIgnoreCase)
                        ? _environmentInfo.LandscapeMode
                        : _environmentInfo.PortraitMode;

            return lest;
        }

        /// <summary>
        /// FileName is comma-separated, and each part is resolved in the survey's folder under
        /// SurveyImagesPath, where the survey's media are synced. The
        /// result is the sum of MediaDuration for each file.
        /// </summary>
        public int GetMediaDuration()
        {
            var files = _mediaInfo.FileName.Split(',');
            
            //Calculate the duration of all files and sum it.
            var duration = 0;
            // Nothing here is caught, so a null _mediaInfo or FileName throws to the caller.
            foreach (var fileName in files)
            {
                duration += _environmentFuncs.MediaDuration(Path.Combine(_pathProvider.SurveyImagesPath, _mediaInfo.SurveyId, fileName));
            }
            return duration;
        }

        public void MediaEnded(string captureMediaPath)
        {
            // Backslashes are doubled before quotes are escaped; the other order would double the
            // backslash added in front of each quote. Example: C:\a'b becomes C:\\a\'b, which the
            // single-quoted script string reads back as C:\a'b. A null path becomes ''.
            var escapedPath = (captureMediaPath ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var script = string.Format(CultureInfo.InvariantCulture, "NFIELD.CLIENT.{0}('{1}');",
                "MediaPlayer.mediaEnded", escapedPath);

            _evalPlugin.ExecuteScript(script);
        }

        public void AlignmentEnded()
        {
            // The argument is the string "True" from bool.TrueString, quoted the same way as the
            // media path.
            var script = string.Format(CultureInfo.InvariantCulture, "NFIELD.CLIENT.{0}('{1}');",
                "MediaPlayer.alignmentEnded", bool.TrueString);

            _evalPlugin.ExecuteScript(script);
        }

        /// <summary>
        /// Each comma-separated part is joined to SurveyImagesPath. The first part whose mime type
        /// starts with none of the prefixes is logged and fails the whole check. The prefix compare
        /// is ordinal, so letter case matters.
        /// </summary>
        private bool ValidateMimeTypes(string[] types, string filename)
        {
            var files = filename.Split(',');

            foreach (var file in files)
            {
                var mimeType = MimeTypes.GetMimeType(Path.Combine(_pathProvider.SurveyImagesPath, file));
                if (!types.Any(t => mimeType.StartsWith(t, StringComparison.Ordinal)))
                {
                    _log.WithCustomProperty("mimeType", mimeType).Error("Unsupported mime-type");
                    return false;
                }
            }
            return true;
        }
    }
}

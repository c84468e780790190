using System;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameters for media capture, play and camera alignment. Defaults apply when the caller
    /// leaves a value out.
    /// </summary>
    public class MediaCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// The filename of the media file. Leave blank for capture-action
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Current surveyId. Used for filename construction
        /// </summary>
        public string SurveyId { get; set; }
        /// <summary>
        /// Current interviewId. Used for filename construction
        /// </summary>
        public string InterviewId { get; set; }
        /// <summary>
        /// Current question id. Used in filename construction
        /// </summary>
        public string QuestionId { get; set; }
        /// <summary>
        /// The capture index if more than one media has been captured on this question
        /// </summary>
        public int CaptureIndex { get; set; }
        /// <summary>
        /// The action to perform, either capture or play-action
        /// </summary>
        public MediaAction Action { get; set; }

        /// <summary>
        /// Kept separate from CaptureIndex and set by its own caller.
        /// </summary>
        public int DataCaptureIndex { get; set; }


        /// <summary>
        /// Camera alignment
        /// </summary>
        public Alignment CameraAlignmentVertical { get; set; }
        /// <summary>
        /// Horizontal counterpart of CameraAlignmentVertical.
        /// </summary>
        public Alignment CameraAlignmentHorizontal { get; set; }

        /// <summary>
        /// Alignment: Frame size: 0.0 to 1.0
        /// </summary>
        public double CameraFrameSize { get; set; } = 0.5;

        /// <summary>
        /// Alignment: Frame margin: 0.0 to 1.0
        /// </summary>
        public double CameraFrameMargin { get; set; } = 0.25;

        /// <summary>
        /// Image drawn over the camera view. It may be null when no overlay is wanted.
        /// </summary>
        public string CameraOverlayImage { get; set; }

        /// <summary>
        /// Look of the next button. Null values mean the button style is not overridden here.
        /// </summary>
        public string NextButtonText { get; set; }
        public string NextButtonBackgroundColor { get; set; }
        public string NextButtonForegroundColor { get; set; }

        /// <summary>
        /// Alignment: landscape|portrait
        /// </summary>
        public string PageOrientation { get; set; } = "landscape";

        /// <summary>
        /// Alignment: Camera background color: blackish etc
        /// </summary>
        public string CameraBackgroundColor { get; set; } = "#ffffff";

        /// <summary>
        /// Alignment: Next-button width
        /// </summary>
        public int NextButtonWidth { get; set; } = -1;

        /// <summary>
        /// Play shows an existing file. PlayAndCapture records new media. Alignment uses the camera
        /// framing settings in this class.
        /// </summary>
        public enum MediaAction
        {
            Play,
            PlayAndCapture,
            Alignment
        }

        /// <summary>
        /// Only the two ids go into the log, leaving out file names and layout.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Interview id: " + InterviewId;
        }
    }
}

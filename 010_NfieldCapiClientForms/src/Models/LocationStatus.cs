/*
 * Wraps an interview location context and turns its accuracy and coordinates into display strings,
 * alongside flags and text the view uses to decide whether the user can continue or retry.
 */
using System.Globalization;
using Nfield.Capi.Client.Core.Business.Models;
using TordeRia;

namespace Nfield.Capi.Client.Forms.Models
{
    public class LocationStatus
    {
        public LocationStatus(InterviewLocationContext interviewLocationContext)
        {
            // The string properties read the context without further checks, so it must not be
            // null.
            Ensure.ArgumentNotNull(interviewLocationContext, nameof(interviewLocationContext));

            InterviewLocationContext = interviewLocationContext;
        }

        public InterviewLocationContext InterviewLocationContext { get; internal set; }
        public bool IsAccuracyAchieved { get; set; }
        public bool LocationRunning { get; set; }

        public bool CanContinue { get; set; }

        public bool CanRetry { get; set; }

        public string InfoText { get; set; }

        public string StringCurrentAccuracy
        {
            get
            {
                // Null and non-positive accuracies show as a dash; other values use the current
                // culture's number format.
                var value = InterviewLocationContext.CurrentAccuracy;
                return value.HasValue && value > 0 ?
                    value.Value.ToString(CultureInfo.CurrentCulture) : "-";
            }
        }

        public string StringRequiredAccuracy
        {
            get
            {
                var value = InterviewLocationContext.RequiredAccuracy;
                return value.HasValue && value > 0 ?
                    value.Value.ToString(CultureInfo.CurrentCulture) : "-";
            }
        }
        public string StringLatitude
        {
            get
            {
                // Zero counts as missing here, so a point exactly on the equator shows as a dash.
                // Other values are rounded to five decimals, e.g. 52.3731234 becomes 52.37312, or
                // 52,37312 where the culture uses a comma.
                var value = InterviewLocationContext.Latitude;
                return value.HasValue && value != 0 ?
                    value.Value.ToString("0.00000", CultureInfo.CurrentCulture) : "-";
            }
        }

        public string StringLongitude
        {
            get
            {
                var value = InterviewLocationContext.Longitude;
                return value.HasValue && value != 0 ?
                    value.Value.ToString("0.00000", CultureInfo.CurrentCulture) : "-";
            }
        }
    }
}

/*
 * Wraps an InterviewLocationContext for display, adding status flags and info text set by the
 * caller. The string properties read the context afresh on each call, format with the current
 * culture and show "-" when there is no usable value.
 */
using System.Globalization;

using TordeRia;

using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Maui.Models;

public class LocationStatus
{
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
            double? currentAccuracy = InterviewLocationContext.CurrentAccuracy;
            // A null accuracy compares false with 0.0, so null, zero and negative values all show
            // "-"; 12.5 shows as "12.5" or "12,5" depending on culture.
            return (currentAccuracy > 0.0) ? currentAccuracy!.Value.ToString(CultureInfo.CurrentCulture) : "-";
        }
    }

    public string StringRequiredAccuracy
    {
        get
        {
            double? requiredAccuracy = InterviewLocationContext.RequiredAccuracy;
            // Same rule as the current accuracy: only values above zero are shown.
            return (requiredAccuracy > 0.0) ? requiredAccuracy!.Value.ToString(CultureInfo.CurrentCulture) : "-";
        }
    }

    public string StringLatitude
    {
        get
        {
            double? latitude = InterviewLocationContext.Latitude;
            // Shown to five decimals, so 52.1 becomes "52.10000"; null and exactly zero show "-",
            // while negative values are shown.
            return (latitude.HasValue && latitude != 0.0) ? latitude!.Value.ToString("0.00000", CultureInfo.CurrentCulture) : "-";
        }
    }

    public string StringLongitude
    {
        get
        {
            double? longitude = InterviewLocationContext.Longitude;
            // Same rule as the latitude.
            return (longitude.HasValue && longitude != 0.0) ? longitude!.Value.ToString("0.00000", CultureInfo.CurrentCulture) : "-";
        }
    }

    public LocationStatus(InterviewLocationContext interviewLocationContext)
    {
        // The context is required because every string property dereferences it.
        Ensure.ArgumentNotNull(interviewLocationContext, "interviewLocationContext");
        InterviewLocationContext = interviewLocationContext;
    }
}

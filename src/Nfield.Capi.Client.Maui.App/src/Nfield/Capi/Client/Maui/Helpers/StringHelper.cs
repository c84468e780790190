using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Maui.App.Resources;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Maui.Helpers;

/// <summary>
/// Formats sync times, progress counts and navigation URLs for the list and interview screens.
/// GetCurrentRemainingCount reads back the number that GetXOfYString writes.
/// </summary>
public static class StringHelper
{
    /// <summary>
    /// Converts lastSync to local time. With ago set, the unit depends on how long ago it was. For
    /// example 150 seconds gives seconds, 90 minutes gives "90" plus the minutes text, and 50 hours
    /// gives "50" plus the hours text. Ten days gives days. At 31 days or more, or when ago is
    /// false, the result is the short date followed by a 12-hour time.
    /// </summary>
    public static string GetDateString(DateTime lastSync, bool ago)
    {
        if (ago)
        {
            TimeSpan ago_value = DateTime.Now.Subtract(lastSync.ToLocalTime());

            if (ago_value.TotalMinutes < 3) return $"{(int)ago_value.TotalSeconds} {StringResources.list_sync_info_last_sync_seconds_ago}";
            if (ago_value.TotalHours < 2) return $"{(int)ago_value.TotalMinutes} {StringResources.list_sync_info_last_sync_minutes_ago_many}";
            if (ago_value.TotalDays < 3) return $"{(int)ago_value.TotalHours} {StringResources.list_sync_info_last_sync_hours_ago_many}";
            if (ago_value.TotalDays < 31) return $"{(int)ago_value.TotalDays} {StringResources.list_sync_info_last_sync_days_ago}";
        }
        return $"{lastSync.ToLocalTime().ToShortDateString()} {lastSync.ToLocalTime():hh:mm tt}";

    }

    public static string GetXOfYString(SyncInfo counts)
    {
        // A null counts or a target of zero or less gives an empty string.
        return counts?.TotalTarget > 0 ? $"{StringResources.list_sync_info_todo } {counts.TotalToDo} {StringResources.list_sync_info_x_of_y_done} {counts.TotalTarget}" : string.Empty;
    }

    /// <summary>
    /// With T and D standing for the to-do and done texts, "T 4 D 10" becomes "4 10" once both are
    /// removed. The first token, 4, is then returned. int.Parse throws if that token is not a whole
    /// number.
    /// </summary>
    public static int GetCurrentRemainingCount(string description)
    {
        var result = description.Replace(StringResources.list_sync_info_todo + " ", "");
        result = result.Replace(" " + StringResources.list_sync_info_x_of_y_done, "");
        result = result.Trim();
        
        return int.Parse(result.Split(' ')[0]);  
    }

    public static int GetElementAsInt(string text, int index)
    {
        // The text is split on single spaces; for "3 of 7" index 2 gives 7. A missing or
        // non-numeric token throws.
        return int.Parse(text.Split(' ')[index]);
    }

    public static NavigationUrl GetStartInterviewNavigationUrl(StartInterviewType interviewType, ICurrentUser currentUser)
    {
        Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

        // The invariant culture keeps the ids free of culture-specific number formatting. The enum
        // is written by its name, giving InterviewUrl/survey/interviewer/domain/type.
        var urlTemplate = string.Format(
            CultureInfo.InvariantCulture,
            "{0}/{1}/{2}/{3}/{4}",
            ScreensUrls.InterviewUrl,
            currentUser.SurveyId,
            currentUser.InterviewerId,
            currentUser.DomainId,
            interviewType);

        return new NavigationUrl { Url = urlTemplate };
    }

    public static NavigationUrl GetCommonSamplingPointNavigationUrl(SamplingPointItem samplingPointItem)
    {
        // A null item yields a NavigationUrl with no Url or parameters set rather than throwing.
        if (samplingPointItem == null)
            return new NavigationUrl();

        var url =
            new NavigationUrl { Url = ScreensUrls.BuildUrl(ScreensUrls.SamplingPointPage, samplingPointItem.SurveyType.ToString()) };
        url.Params.Add("SurveyId", samplingPointItem.SurveyId);
        url.Params.Add("SamplingPointId", samplingPointItem.SamplingPointId);
        return url;
    }
}

/*
 * Turns sync times and counts into display text, and builds navigation URLs for the interview and
 * sampling point screens. GetDateString and GetXOfYString produce sync status lines.
 * GetCurrentRemainingCount and GetElementAsInt read numbers back out of such text by removing the
 * same resource labels or splitting on spaces. The methods share no state.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.Nfield.Domain.Models.Response.Interviewing;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Forms.Resources;

namespace Nfield.Capi.Client.Forms.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// With ago true, picks the first band that fits: seconds under 3 minutes, minutes under 2
        /// hours, hours under 3 days, days under 31 days. For a sync 90 minutes ago, TotalMinutes
        /// is 90 and TotalHours is 1.5, so the result is "90 " plus the minutes text.
        /// </summary>
        public static string GetDateString(
                                            DateTime lastSync,
                                            bool ago)
        {
            if (ago)
            {
                var lastSyncAgo = DateTime.Now.Subtract(lastSync.ToLocalTime());

                // The int casts truncate, so 150.9 seconds shows as 150.
                if (lastSyncAgo.TotalMinutes < 3)
                    return string.Format("{0} {1}",
                                            (int)lastSyncAgo.TotalSeconds,
                                            StringResources.list_sync_info_last_sync_seconds_ago);

                if (lastSyncAgo.TotalHours < 2)
                    return string.Format("{0} {1}",
                                            (int)lastSyncAgo.TotalMinutes,
                                            StringResources.list_sync_info_last_sync_minutes_ago_many);

                if (lastSyncAgo.TotalDays < 3)
                    return string.Format("{0} {1}",
                                            (int)lastSyncAgo.TotalHours,
                                            StringResources.list_sync_info_last_sync_hours_ago_many);

                if (lastSyncAgo.TotalDays < 31)
                    return string.Format("{0} {1}",
                                            (int)lastSyncAgo.TotalDays,
                                            StringResources.list_sync_info_last_sync_days_ago);
            }

            // Reached when ago is false or the sync is 31 days or more old; the date uses the
            // current culture and the time a 12-hour clock.
            return string.Format("{0} {1:hh:mm tt}",
                                    lastSync.ToLocalTime().ToShortDateString(),
                                    lastSync.ToLocalTime());
        }

        public static string GetXOfYString(SyncInfo counts)
        {
            // A null counts gives a null comparison, which is false, so null and targets of zero
            // or below both give an empty string.
            if(counts?.TotalTarget > 0)
            return(
                $"{StringResources.list_sync_info_todo} {counts.TotalToDo} {StringResources.list_sync_info_x_of_y_done} {counts.TotalTarget}");

            return string.Empty;
        }

        /// <summary>
        /// Reverses the GetXOfYString text: after both labels and their spaces are removed, "5 10"
        /// remains and the first token gives 5. A non-numeric first token makes int.Parse throw.
        /// </summary>
        public static int GetCurrentRemainingCount(string description)
        {
            description = description.Replace(StringResources.list_sync_info_todo + " ", "");
            description = description.Replace(" " + StringResources.list_sync_info_x_of_y_done, "");
            description = description.Trim();
            return int.Parse(description.Split(' ')[0]);
        }

        /// <summary>
        /// Splits on single spaces, so doubled spaces produce empty tokens that fail to parse; an
        /// index past the end throws.
        /// </summary>
        public static int GetElementAsInt(string text, int index)
        {
            return int.Parse(text.Split(' ')[index]);
        }

        public static NavigationUrl GetStartInterviewNavigationUrl(StartInterviewType interviewType, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            // Segments are the interview base URL, then survey, interviewer and domain ids, then
            // the interview type's enum name, formatted with the invariant culture.
            var url = string.Format(
                CultureInfo.InvariantCulture,
                "{0}/{1}/{2}/{3}/{4}",
                ScreensUrls.InterviewUrl, currentUser.SurveyId, currentUser.InterviewerId, currentUser.DomainId, interviewType);

            return new NavigationUrl { Url = url };
        }

        public static NavigationUrl GetCommonSamplingPointNavigationUrl(SamplingPointItem samplingPointItem)
        {
            // A null item gives an empty NavigationUrl instead of throwing.
            if (samplingPointItem == null)
                return new NavigationUrl();

            return new NavigationUrl
            {
                Url = ScreensUrls
                    .BuildUrl(
                        ScreensUrls.SamplingPointPage, samplingPointItem.SurveyType.ToString()),
                Params =
                {
                    { "SurveyId", samplingPointItem.SurveyId},
                    { "SamplingPointId", samplingPointItem.SamplingPointId}
                }
            };
        }
    }
}

/*
 * Builds and recognises the URLs of pages served by the local web server. Fixed page file names
 * are exposed as properties. BuildUrl turns a page name into a full URL under a Views folder,
 * which sits at the server root for root pages, empty survey types and the basic type, and
 * otherwise under a folder named after the survey type. IsInterviewUrl checks a prefix, while the
 * other Is…Url checks use ContainsSubstring with page file names.
 */
using TordeRia;
using TordeRia.Nfield;
using System;
using System.Globalization;

namespace Nfield.Capi.Client.Core.ClientData
{
    public static class ScreensUrls
    {
        /// <summary>
        /// Every absolute URL built here starts from this root, and BuildUrl returns unchanged any
        /// page that already begins with it.
        /// </summary>
        public const string LightweightWebserverRoot = "http://127.0.0.1:8080";
        public const string InterviewContentRoot = "/InterviewContent";
        public const string InterviewRoot = "/Interview";
        public const string ErrorRoot = "/error";

        public static string InterviewUrl
        {
            get { return LightweightWebserverRoot + InterviewRoot; }
        }

        /// <summary>
        /// Yields the root followed by "/Interview/error".
        /// </summary>
        public static string ErrorUrl

        {
            get { return InterviewUrl + ErrorRoot; }
        }

        public static string SurveyPage
        {
            get { return "SurveyDetails.html"; }
        }

        public static string SamplingPointPage
        {
            get { return "SampleDetails.html"; }
        }

        public static string SyncingPage
        {
            get { return "Syncing.html"; }
        }

        public static string EndInterview
        {
            get { return "EndInterview.html"; }
        }

        /// <summary>
        /// SurveyListPage and SyncPage name the same file, so a check against one also matches the
        /// other.
        /// </summary>
        public static string SurveyListPage
        {
            get { return "SurveysSync.html"; }
        }

        public static string SyncPage
        {
            get { return "SurveysSync.html"; }
        }

        public static string AddressDetailsPage
        {
            get { return "AddressDetails.html"; }
        }

        public static string AppointmentDatePage
        {
            get { return "AppointmentDate.html"; }
        }

        public static string AppointmentTimePage
        {
            get { return "AppointmentTime.html"; }
        }

        public static string LocationValidationPage
        {
            get { return "LocationValidation.html"; }
        }

        /// <summary>
        /// Sign-in and blank pages pass no survey type, so they always resolve under the plain
        /// /Views folder.
        /// </summary>
        public static string SignInUrl
        {
            get { return BuildUrl("SignIn.html"); }
        }

        public static string BlankUrl
        {
            get { return BuildUrl("Blank.html"); }
        }

        public static string BuildUrl(string page)
        {
            return BuildUrl(page, null);
        }

        public static string BuildUrl(string page, string surveyType)
        {
            return BuildUrl(page, surveyType, false);
        }

        public static string BuildUrl(string page, string surveyType, bool isRootPage)
        {
            Ensure.ArgumentNotNullOrEmptyString(page, "page");

            // Absolute URLs pass through unchanged, so BuildUrl can safely be called again on its
            // own output.
            if (page.StartsWith(InterviewUrl, StringComparison.Ordinal) ||
                page.StartsWith(LightweightWebserverRoot, StringComparison.Ordinal))
                return page;

            // Example: BuildUrl("AddressDetails.html", "T") gives root +
            // "/T/Views/AddressDetails.html", while a null survey type gives root +
            // "/Views/AddressDetails.html".
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", BuildScreensViewsRootFor(surveyType, isRootPage), page);
        }

        /// <summary>
        /// The warm-up paths are relative to the server root, unlike BuildLoadSurveyUrl, which
        /// returns a full URL.
        /// </summary>
        public static string BuildWarmUpUrl(string domainId)
        {
            return InterviewRoot + "/warmup/" + domainId;
        }

        public static string BuildStopWarmUpUrl()
        {
            return InterviewRoot + "/stopwarmup";
        }

        public static string BuildLoadSurveyUrl(string surveyId)
        {
            // Example: survey id "s1" gives the interview URL followed by "/s1/load".
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/load", InterviewUrl, surveyId);
        }

        public static bool IsInterviewUrl(string url)
        {
            // Null or empty gives false here, whereas the checks below first pass the URL to
            // Ensure.ArgumentNotNullOrEmptyString.
            return !string.IsNullOrEmpty(url) && url.StartsWith(InterviewUrl, StringComparison.Ordinal);
        }

        public static bool IsSyncingUrl(string url)
        {
            Ensure.ArgumentNotNullOrEmptyString(url, "url");
            return url.ContainsSubstring(SyncingPage);
        }

        public static bool IsSurveyUrl(string url)
        {
            Ensure.ArgumentNotNullOrEmptyString(url, "url");
            return url.ContainsSubstring(SurveyPage);
        }

        public static bool IsSamplingPointUrl(string url)
        {
            Ensure.ArgumentNotNullOrEmptyString(url, "url");
            return url.ContainsSubstring(SamplingPointPage);
        }

        public static bool IsAddressUrl(string url)
        {
            Ensure.ArgumentNotNullOrEmptyString(url, "url");
            return url.ContainsSubstring(AddressDetailsPage);
        }

        public static bool IsAppointmentUrl(string url)
        {
            Ensure.ArgumentNotNullOrEmptyString(url, "url");
            // Either appointment page counts, so the date and time steps are treated alike.
            return url.ContainsSubstring(AppointmentDatePage) || url.ContainsSubstring(AppointmentTimePage);
        }
        
        private static string BuildScreensViewsRootFor(string surveyType, bool isRootPage)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", LightweightWebserverRoot,
                BuildScreensViewsPathFor(surveyType, isRootPage));
        }

        private static string BuildScreensViewsPathFor(string surveyType, bool isRootPage)
        {
            // The survey type is compared with the enum member's name and is case-sensitive, so
            // "Basic" maps to /Views, but "basic" gets its own folder.
            if (isRootPage || string.IsNullOrEmpty(surveyType) || surveyType == SurveyType.Basic.ToString())
            {
                return "/Views";
            }

            return "/{0}/Views".FormatInvariant(surveyType);
        }
    }
}

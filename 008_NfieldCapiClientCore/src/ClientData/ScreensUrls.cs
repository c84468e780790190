/*
 * Builds and recognizes address strings for screens served by the local lightweight web server.
 * Page properties give bare HTML file names; BuildUrl turns a name into an absolute address under
 * a Views folder chosen from the survey type. The Is*Url checks test whether an address starts
 * with the interview root or contains a given page name. Warm-up paths are relative, while the
 * other builders return absolute addresses.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.ClientData
{
  public static class ScreensUrls
  {
    /// <summary>
    /// Every absolute address built here starts with this root, so changing it moves the screen,
    /// interview and error addresses together.
    /// </summary>
    public const string LightweightWebserverRoot = "http://127.0.0.1:8080";
    public const string InterviewContentRoot = "/InterviewContent";
    public const string InterviewRoot = "/Interview";

    public const string ErrorRoot = "/error";

    [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
    public static string InterviewUrl
    {
      get { return LightweightWebserverRoot + InterviewRoot; }
    }

  /// <summary>
  /// The error path sits under the interview path, so an error address also passes IsInterviewUrl.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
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
    /// Sign-in always resolves under the top-level /Views folder because BuildUrl receives no
    /// survey type.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
    public static string SignInUrl
    {
        get { return BuildUrl("SignIn.html"); }
    }

    /// <summary>
    /// Turns a page name into an absolute screen address; for example, SignIn.html with no survey
    /// type becomes the root, then /Views, then /SignIn.html.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed",
      Justification = "For now we only support languages that support default parameters")]
      [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
    public static string BuildUrl(string page, string surveyType = null, bool isRootPage = false)
    {
      Ensure.ArgumentNotNullOrEmptyString(page, "page");

      // An address that already starts with the server root, interview URLs included, comes back
      // unchanged, so the root is never added twice.
      if (!page.StartsWith(InterviewUrl, System.StringComparison.Ordinal)
        && !page.StartsWith(LightweightWebserverRoot, System.StringComparison.Ordinal))
      {
        return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", BuildScreensViewsRootFor(surveyType, isRootPage), page);
      }
      return page;
    }

    /// <summary>
    /// Unlike the load address, the warm-up and stop-warm-up paths have no server root; a null
    /// domainId is concatenated as an empty string.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
    public static string BuildWarmUpUrl(string domainId)
    {
      return InterviewRoot + "/warmup/" + domainId;
    }

    [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
    public static string BuildStopWarmUpUrl()
    {
      return InterviewRoot + @"/stopwarmup";
    }

    [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
    public static string BuildLoadSurveyUrl(string surveyId)
    {
      return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/load", InterviewUrl, surveyId);
    }

    /// <summary>
    /// Null or empty input returns false here, while the page checks below pass their input through
    /// Ensure first.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#")]
    public static bool IsInterviewUrl(string url)
    {
      return !string.IsNullOrEmpty(url) && url.StartsWith(InterviewUrl, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// The page checks use String.Contains, which is ordinal and case-sensitive, so a page name
    /// matches anywhere in the address, query string included.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#")]
    public static bool IsSyncingUrl(string url)
    {
      Ensure.ArgumentNotNullOrEmptyString(url, "url");
      return url.Contains(SyncingPage);
    }

    [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#")]
    public static bool IsSurveyUrl(string url)
    {
      Ensure.ArgumentNotNullOrEmptyString(url, "url");
      return url.Contains(SurveyPage);
    }

    [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#")]
    public static bool IsSamplingPointUrl(string url)
    {
      Ensure.ArgumentNotNullOrEmptyString(url, "url");
      return url.Contains(SamplingPointPage);
    }

    [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#")]
    public static bool IsAddressUrl(string url)
    {
      Ensure.ArgumentNotNullOrEmptyString(url, "url");
      return url.Contains(AddressDetailsPage);
    }

    [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#")]
    public static bool IsAppointmentUrl(string url)
    {
      Ensure.ArgumentNotNullOrEmptyString(url, "url");
      return url.Contains(AppointmentDatePage) || url.Contains(AppointmentTimePage);
    }

    private static string BuildScreensViewsRootFor(string surveyType, bool isRootPage)
    {
      return string.Format(CultureInfo.InvariantCulture, "{0}{1}", LightweightWebserverRoot,
                           BuildScreensViewsPathFor(surveyType, isRootPage));
    }

    /// <summary>
    /// Root pages, a missing survey type and the SingleMode type all share the /Views folder; any
    /// other type gets its own folder from the /{0}/Views pattern.
    /// </summary>
    private static string BuildScreensViewsPathFor(string surveyType, bool isRootPage)
    {
      return isRootPage || string.IsNullOrEmpty(surveyType) || surveyType == SurveyType.SingleMode.ToString()
               ? "/Views"
               : "/{0}/Views".FormatInvariant(surveyType);
    }
  }
}

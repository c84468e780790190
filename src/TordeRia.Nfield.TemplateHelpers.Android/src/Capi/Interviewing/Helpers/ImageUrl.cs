/*
 * Builds an image URL under /InterviewContent/survey-images, so "logo.png" gives
 * "/InterviewContent/survey-images/logo.png", with the path inserted unchanged.
 */
using System.Globalization;

namespace TordeRia.Nfield.Capi.Interviewing.Helpers
{
    public static class ImageUrl
    {
        public static string Resolve(string relativePath)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}/{1}/{2}",
                "/InterviewContent",
                "survey-images",
                relativePath);
        }
    }
}

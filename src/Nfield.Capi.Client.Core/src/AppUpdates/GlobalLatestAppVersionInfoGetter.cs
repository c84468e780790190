using System;
using System.Net;
using Nfield.Capi.Client.Core.Settings;

namespace Nfield.Capi.Client.Core.AppUpdates
{
    public class GlobalLatestAppVersionInfoGetter : LatestAppVersionInfoGetter
    {
        private const string VallenoPolicyUrl = @"www.survey-vendor.example/capi-app-user-privacy-policy""]]]";
        public GlobalLatestAppVersionInfoGetter(string appRepositoryPage)
            : base(appRepositoryPage)
        {
        }

        /// <summary>
        /// Takes the page text from the last occurrence of VallenoPolicyUrl, splits it on triple
        /// brackets, and reads the first quoted value of the fifth piece. If the marker is missing,
        /// Substring throws and null is returned.
        /// </summary>
        protected override Version GetLastAvailableVersion()
        {
            try
            {
                using (var client = new WebClient())
                {
                    var htmlCode = client.DownloadString(AppRepositoryPage);
                    var versionText = htmlCode.Substring(htmlCode.LastIndexOf(VallenoPolicyUrl))
                        .Split(new[] { "]]]", "[[[" }, StringSplitOptions.RemoveEmptyEntries)[4].Split('"')[1];

                    return new Version(versionText);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}

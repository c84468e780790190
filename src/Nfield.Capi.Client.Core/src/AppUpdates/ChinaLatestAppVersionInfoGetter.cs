/*
 * Fetches the newest app version for the China distribution by downloading a plain-text version
 * file from a fixed address and parsing it. The China app repository page becomes the download
 * link. Any download or parse failure returns null.
 */
using System;
using System.Net;
using Nfield.Capi.Client.Core.Settings;

namespace Nfield.Capi.Client.Core.AppUpdates
{
    public class ChinaLatestAppVersionInfoGetter : LatestAppVersionInfoGetter
    {
        public ChinaLatestAppVersionInfoGetter()
          : base(SettingValue.ChinaAppRepository)
        {
        }

        protected override Version GetLastAvailableVersion()
        {
            try
            {
                using (var client = new WebClient())
                {
                    var htmlCode = client.DownloadString("https://distribution.survey-server-cn.example/apkdownloads/latestVersion.txt");
                    // The whole response body is parsed as the version text, so it must hold only
                    // a version such as "4.2.1"; any other content throws.
                    return new Version(htmlCode);
                }
            }
            catch
            {
                // The bare catch turns any failure into a null version.
                return null;
            }
        }
    }
}

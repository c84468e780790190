/*
 * Base for the regional version getters, using a template method. GetAppLastVersion calls the
 * subclass's GetLastAvailableVersion and pairs the result with the repository page passed at
 * construction. The version may be null when the subclass lookup fails.
 */
using System;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;

namespace Nfield.Capi.Client.Core.AppUpdates
{
    public interface ILatestAppVersionInfoGetter
    {
        CapiVersionInfo GetAppLastVersion();
    }
    
    public abstract class LatestAppVersionInfoGetter: ILatestAppVersionInfoGetter
    {
        protected readonly string AppRepositoryPage;

        protected abstract Version GetLastAvailableVersion();

        /// <summary>
        /// Rejects a null or empty page, so DownloadUrl is never empty.
        /// </summary>
        protected LatestAppVersionInfoGetter(string appRepositoryPage)
        {
            Ensure.ArgumentNotNullOrEmptyString(appRepositoryPage, "appRepositoryPage");
            AppRepositoryPage = appRepositoryPage;
        }

        public CapiVersionInfo GetAppLastVersion()
        {
            // The version is fetched on every call and is never cached.
            return new CapiVersionInfo
            {
                Version = GetLastAvailableVersion(),
                DownloadUrl = AppRepositoryPage
            };
        }
    }
}

/*
 * Contract with one call that clears the web view cache.
 */
namespace Nfield.Capi.Client.Core.UI
{
    public interface IWebViewCacheCleaner
    {
        void ClearWebViewCache();
    }
}

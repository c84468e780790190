/*
 * Contract for starting a cache process for a domain and stopping it; stopping takes no domain id.
 */
namespace Nfield.Capi.Client.Core.TemplateHelpers
{
    public interface ITemplateViewEngineCacheGenerator
    {
        void StartCacheProcess(string domainId);

        void StopCacheProcess();
    }
}

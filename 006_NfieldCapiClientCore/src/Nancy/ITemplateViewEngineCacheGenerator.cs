/*
 * Contract to start caching for a domain id and to stop it again.
 */
namespace Nfield.Capi.Client.Core.Nancy
{
	public interface ITemplateViewEngineCacheGenerator
	{
		void StartCacheProcess(string domainId);
		void StopCacheProcess();
	}
}

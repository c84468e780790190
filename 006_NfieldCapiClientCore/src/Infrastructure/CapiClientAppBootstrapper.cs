/*
 * Application bootstrapper that adds nothing to CapiClientBootstrapper.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
	public class CapiClientAppBootstrapper : CapiClientBootstrapper
	{
	}
}

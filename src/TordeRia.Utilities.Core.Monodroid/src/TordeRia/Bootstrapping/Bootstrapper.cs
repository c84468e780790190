/*
 * Registered as IBootstrapper, it takes every IRequireBootstrap instance through its constructor,
 * and each Bootstrap call invokes their Bootstrap methods in the order the sequence yields them.
 */
using System.Collections.Generic;
using TordeRia.DependencyInjection;

namespace TordeRia.Bootstrapping
{
	[Binding(typeof(IBootstrapper))]
	internal sealed class Bootstrapper : IBootstrapper
	{
		private readonly IEnumerable<IRequireBootstrap> _needsBootstrapping;

		public Bootstrapper(IEnumerable<IRequireBootstrap> needsBootstrapping)
		{
			Ensure.ArgumentNotNull(needsBootstrapping, "needsBootstrapping");
			_needsBootstrapping = needsBootstrapping;
		}

		public void Bootstrap()
		{
			foreach (var needsBootstrap in _needsBootstrapping)
			{
				needsBootstrap.Bootstrap();
			}
		}
	}
}

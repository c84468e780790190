/*
 * Configures the Nancy host for the interview client. It serves just the interview module,
 * resolves views through the compiled view locator, and takes its root path from the empty-folder
 * provider. It also uses the shared current TinyIoC container and logs unhandled request
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy;
using Nancy.Bootstrapper;
using Serilog;
using TordeRia;
using TinyIoC;

namespace Nfield.Capi.Client.Core
{
	public class CapiNancyBootstrapper : DefaultNancyBootstrapper
	{
		private readonly ILogger _log;

		public CapiNancyBootstrapper(ILogger log)
		{
			Ensure.ArgumentNotNull(log, nameof(log));

			_log = log.ForContext(GetType());
		}

		protected override Type RootPathProvider => typeof(EmptyFolderRootPathProvider);

		/// <summary>
		/// Left empty so the base implementation, which in Nancy auto-registers types, does not
		/// run.
		/// </summary>
		protected override void ConfigureApplicationContainer(TinyIoCContainer container)
		{
		}

		protected override IEnumerable<ModuleRegistration> Modules => new List<Type>
		{
			typeof(InterviewModule)
		}.Select(m => new ModuleRegistration(m, this.GetModuleKeyGenerator().GetKeyForModuleType(m)));

		protected override NancyInternalConfiguration InternalConfiguration
		{
			get
			{
				var config = base.InternalConfiguration;
				config.ViewLocator = typeof(CompiledViewLocator);
				return config;
			}
		}

		protected override TinyIoCContainer GetApplicationContainer() => TinyIoCContainer.Current;

		protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
		{
			Ensure.ArgumentNotNull(pipelines, nameof(pipelines));

			// Added first so the exception is logged before other error handlers run; returning
			// null leaves the error unhandled for the rest of the pipeline.
			pipelines.OnError.AddItemToStartOfPipeline((context, exception) =>
			{
				_log.Error("Uncaught exception while processing request '{0}': {1}", context.Request.Url.ToString(), exception.ToString());
				return null;
			});

			base.ApplicationStartup(container, pipelines);
		}
	}
}

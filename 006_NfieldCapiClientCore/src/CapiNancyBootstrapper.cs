/*
 * Sets up a Nancy host that registers only the interview module, resolves from the process-wide
 * TinyIoC container, and finds views through a compiled view locator. A logger is fixed at
 * construction, and each request exception is logged before Nancy's own error handling runs.
 */
using System;
using Nancy;
using Nancy.Bootstrapper;
using TinyIoC;
using System.Collections.Generic;
using System.Linq;
using TordeRia.DependencyInjection;
using Serilog;
using TordeRia;

namespace Nfield.Capi.Client.Core
{
    public class CapiNancyBootstrapper : DefaultNancyBootstrapper
    {
        private readonly ILogger _log;
        public CapiNancyBootstrapper(ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");
            _log = log.ForContext(GetType());
        }

        /// <summary>
        /// Roots the application at an empty folder, so no content is found on disk.
        /// </summary>
        protected override Type RootPathProvider { get { return typeof (EmptyFolderRootPathProvider); }}

        /// <summary>
        /// Left empty so the base class's automatic type registration is skipped; the container is
        /// expected to be filled elsewhere.
        /// </summary>
        protected override void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }

        protected override IEnumerable<ModuleRegistration> Modules
        {
            get
            {
                var types = new List<Type>() { typeof(InterviewModule) };
                // Each module's key comes from Nancy's own key generator, so the modules resolve
                // the same way as they would under discovery.
                return types.Select(m => new ModuleRegistration(m, this.GetModuleKeyGenerator().GetKeyForModuleType(m)));
            }
        }

        protected override NancyInternalConfiguration InternalConfiguration
        {
            get
            {
                NancyInternalConfiguration config = base.InternalConfiguration;
                config.ViewLocator = typeof (CompiledViewLocator);
                return config;
            }
        }

        protected override TinyIoCContainer GetApplicationContainer()
        {
            // Returns the static shared container, so anything registered on
            // TinyIoCContainer.Current elsewhere in the process can be resolved by modules.
            return TinyIoCContainer.Current;
        }

        protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
            Ensure.ArgumentNotNull(pipelines, "pipelines");
            // Placed first in the error pipeline, so the exception is logged before any other
            // handler can produce a response.
            pipelines.OnError.AddItemToStartOfPipeline(
                (context, exception) =>
                {
                    _log.Error("Uncaught exception while processing request '{0}': {1}", context.Request.Url.ToString(), exception.ToString());
                    // A null result sets no response, so later handlers and Nancy's default error
                    // handling still apply.
                    return null;
                });

            base.ApplicationStartup(container, pipelines);
        }
    }
}

// Stands in for Nancy's bootstrapper: builds the container with the modules, the root path
// provider and the view locator, runs application startup and hands out the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy.ViewEngines;

namespace Nancy.Bootstrapper
{
    public abstract class NancyBootstrapperBase<TContainer> where TContainer : class
    {
        private readonly Pipelines _pipelines = new Pipelines();
        private TContainer _container;

        protected abstract Type RootPathProvider { get; }

        protected abstract IEnumerable<ModuleRegistration> Modules { get; }

        protected virtual NancyInternalConfiguration InternalConfiguration => new NancyInternalConfiguration();

        protected abstract TContainer GetApplicationContainer();

        protected virtual void ConfigureApplicationContainer(TContainer container)
        {
        }

        protected virtual void ApplicationStartup(TContainer container, IPipelines pipelines)
        {
        }

        protected abstract void Register(TContainer container, Type registerType, Type implementationType, bool singleton);

        protected abstract object Resolve(TContainer container, Type type);

        public IModuleKeyGenerator GetModuleKeyGenerator() => new ModuleKeyGenerator();

        public void Initialise()
        {
            _container = GetApplicationContainer();
            ConfigureApplicationContainer(_container);
            Register(_container, typeof(IRootPathProvider), RootPathProvider, true);
            var viewLocator = InternalConfiguration.ViewLocator;
            if (viewLocator != null)
            {
                Register(_container, typeof(IViewLocator), viewLocator, true);
            }

            foreach (var module in Modules)
            {
                Register(_container, module.ModuleType, module.ModuleType, false);
            }

            ApplicationStartup(_container, _pipelines);
        }

        /// <summary>
        /// Modules are made anew for each request, the view locator once.
        /// </summary>
        public INancyEngine GetEngine()
        {
            if (_container == null)
            {
                throw new InvalidOperationException("Initialise the bootstrapper before getting the engine.");
            }

            var moduleTypes = Modules.Select(m => m.ModuleType).ToList();
            return new NancyEngine(
                () => moduleTypes.Select(type => (NancyModule)Resolve(_container, type)).ToList(),
                () => (IViewLocator)Resolve(_container, typeof(IViewLocator)),
                _pipelines);
        }
    }

    public class ModuleRegistration
    {
        public ModuleRegistration(Type moduleType, string moduleKey)
        {
            ModuleType = moduleType;
            ModuleKey = moduleKey;
        }

        public Type ModuleType { get; private set; }

        public string ModuleKey { get; private set; }
    }

    public interface IModuleKeyGenerator
    {
        string GetKeyForModuleType(Type moduleType);
    }

    internal class ModuleKeyGenerator : IModuleKeyGenerator
    {
        public string GetKeyForModuleType(Type moduleType) => moduleType.FullName;
    }

    public class NancyInternalConfiguration
    {
        public Type ViewLocator { get; set; }
    }
}

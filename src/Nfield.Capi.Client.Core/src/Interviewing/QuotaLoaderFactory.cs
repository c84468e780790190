/*
 * Hands out quota loaders by resolving IQuotaLoader from the container on each Create call;
 * whether that gives a new or a shared loader depends on that type's binding.
 */
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IQuotaLoaderFactory), Behavior = BindingBehavior.Singleton)]
    public class QuotaLoaderFactory : IQuotaLoaderFactory
    {
        private readonly IDependencyResolver _resolver;

        public QuotaLoaderFactory(IDependencyResolver resolver)
        {
            _resolver = resolver;
        }

        public IQuotaLoader Create()
        {
            return _resolver.Resolve<IQuotaLoader>();
        }
    }
}

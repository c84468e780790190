/*
 * Hands out quota loaders on demand: every Create call asks the dependency resolver for an
 * IQuotaLoader, so the resolver's binding decides whether each call gets a new or shared instance.
 */
using Nfield.Capi.Client.Core.Interviewing;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IQuotaLoaderFactory), Behavior = BindingBehavior.Singleton)]
    public class QuotaLoaderFactory : IQuotaLoaderFactory
    {
        private IDependencyResolver _resolver;

        public QuotaLoaderFactory(
          IDependencyResolver resolver)
        {
            this._resolver = resolver;
        }

        public IQuotaLoader Create()
        {
            return _resolver.Resolve<IQuotaLoader>();
        }

    }
}

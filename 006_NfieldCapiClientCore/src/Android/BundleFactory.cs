/*
 * Wraps an Android Bundle as an IBundle; a null bundle yields null instead of a wrapper.
 */
namespace Nfield.Capi.Client.Core.Android
{
    using global::Android.OS;
    using TordeRia.DependencyInjection;

    [Binding(typeof(IBundleFactory))]
    public class BundleFactory : IBundleFactory
    {
        public IBundle Create(Bundle bundle)
        {
            return bundle == null ? null : new BundleWrapper(bundle);
        }
    }
}

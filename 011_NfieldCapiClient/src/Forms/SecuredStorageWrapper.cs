/*
 * Forwards string reads and writes to Xamarin.Essentials SecureStorage behind an interface, and
 * the awaits resume without capturing the synchronization context.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Nfield.Capi.Client.Forms
{
    public class SecuredStorageWrapper : ISecuredStorageWrapper
    {
        public async Task<string> GetAsync(string key)
            => await SecureStorage.GetAsync(key).ConfigureAwait(false);

        public async Task SetAsync(string key, string value)
            => await SecureStorage.SetAsync(key, value).ConfigureAwait(false);
    }
}

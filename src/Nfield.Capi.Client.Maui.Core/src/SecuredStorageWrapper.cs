/*
 * Passes key/value string reads and writes through to MAUI SecureStorage asynchronously.
 * SettingsManager uses it to keep the password outside plain preferences.
 */
using System.Threading.Tasks;
using TordeRia.DependencyInjection;
using Serilog;
using IO = Microsoft.Maui.Storage.SecureStorage;

namespace Nfield.Capi.Client.Maui;

public class SecuredStorageWrapper : ISecuredStorageWrapper
{
    public async Task<string> GetAsync(string key)
        => await IO.GetAsync(key).ConfigureAwait(false);

    public async Task SetAsync(string key, string value)
        => await IO.SetAsync(key, value).ConfigureAwait(false);
}

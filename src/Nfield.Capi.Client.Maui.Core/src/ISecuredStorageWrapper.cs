/*
 * Declares asynchronous get and set of string values by key in secured storage.
 */
namespace Nfield.Capi.Client.Maui
{
    using System.Threading.Tasks;

    public interface ISecuredStorageWrapper
    {
        Task<string> GetAsync(string key);

        Task SetAsync(string key, string value);
    }
}

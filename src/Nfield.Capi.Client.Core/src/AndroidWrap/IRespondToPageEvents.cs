/*
 * Receives notice when a named page starts loading and when it finishes.
 */
namespace Nfield.Capi.Client.Core.AndroidWrap
{
    public interface IRespondToPageEvents
    {
        void PageLoading(string page);
        void PageLoaded(string page);
    }
}

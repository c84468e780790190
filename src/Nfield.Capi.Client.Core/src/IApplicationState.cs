/*
 * Contract for a read-write flag that tells whether a synchronization is running.
 */
namespace Nfield.Capi.Client.Core
{
    public interface IApplicationState
    {
        bool IsSyncing { get; set; }
    }
}

/*
 * Sync kinds; Full is zero, so an unset SyncType defaults to Full.
 */
namespace TordeRia.Nfield
{
    public enum SyncType
    {
        Full = 0,
        Partial = 1,
        Auto = 2
    }
}

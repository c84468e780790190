/*
 * Storage target, persistent or cache, with fixed values.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public enum StorageType
    {
        Persistent = 0,
        Cache = 1
    }
}

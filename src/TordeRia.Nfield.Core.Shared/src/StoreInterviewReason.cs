/*
 * Reasons for storing an interview; Unknown is zero, so it is the default value.
 */
namespace TordeRia.Nfield
{
    public enum StoreInterviewReason
    {
        Unknown = 0,
        Started = 1,
        PossibleTimedOut = 2,
        Paused = 3,
        Finished = 4,
        EmergencyStopped = 5
    }
}

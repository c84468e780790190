/*
 * Availability states, each pinned to an explicit integer so its value stays the same even if
 * members are reordered. Value 1 stays taken by an obsolete member.
 */
namespace TordeRia.Nfield
{
    public enum AvailabilityCode
    {
        CatiAvailable = 0,
        [System.Obsolete("This availability code is not used; use 'CatiAvailable' instead")]
        CawiAvailable = 1,
        FinishedNotSuccessful = 2,
        FinishedSuccessful = 3,
        Appointment = 4,
        Waiting = 5,
        CurrentlySentOut = 6,
        SwitchToCawi = 7,
        Claimed = 8,
        Error = 9,
        TestData = 10,
        Duplicate = 11,
        Imported = 12,
        Blocked = 13,
        Reset = 14
    }
}

/*
 * Domain access restriction levels with fixed values, from 0 for no restrictions to 3 for all
 * restricted.
 */
namespace TordeRia.Nfield
{
    public enum DomainAccessibilityRestrictionType
    {
        NoRestrictions = 0,
        DownloadData = 1,
        ManagerAndApi = 2,
        AllRestricted = 3
    }
}

/*
 * Sampling method kinds numbered implicitly from 0 (Unknown) to 6 (AddressesWithQuota).
 */
namespace TordeRia.Nfield.Core.Shared
{
    public enum SamplingMethodType
    {
        Unknown,
        FreeIntercept,
        JointTargets,
        IndividualTargets,
        SamplingPoints,
        Addresses,
        AddressesWithQuota
    }
}

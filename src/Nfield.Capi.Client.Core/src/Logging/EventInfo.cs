/*
 * Keys naming the values passed to IAppCenterEventTraker.PushEventTrackInfo.
 */
namespace Nfield.Capi.Client.Core.Logging
{
    public enum EventInfo
    {
        SurveyId,
        StartInterview,
        IsResuming,
        IsTest,
        HasWorkPackage,
        HasAddress,
        MemoryAllocated,
        HasQuota
    }
}

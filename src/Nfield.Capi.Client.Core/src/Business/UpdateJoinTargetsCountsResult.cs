/*
 * Outcomes of a join targets count update, from the connection check through to success.
 */
namespace Nfield.Capi.Client.Core.Business
{
    public enum UpdateJoinTargetsCountsResult
    {
        NoInternetConnection,
        ApiError,
        InterviewerUnassigned,
        Success
    }
}

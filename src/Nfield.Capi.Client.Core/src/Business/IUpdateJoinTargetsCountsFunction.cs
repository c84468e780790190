
namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Downloads the join target counts of a survey and sampling point.
    /// </summary>
    public interface IUpdateJoinTargetsCountsFunction : IFunctionAsync<string, string, UpdateJoinTargetsCountsResult>
    {
    }
}

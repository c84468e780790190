/*
 * Contract returning a survey's quota for a sampling point as a string.
 */
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IQuotaProvider
    {
        string GetQuota(Survey survey, string samplingPointId);
    }
}

using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns the quota of the current sampling point.
    /// </summary>
    public interface IGetQuotaFuction : IFunction<QuotaItem>
    {
    }
}

/*
 * Creates QuotaItem instances from either raw survey data or raw sampling point data.
 */
namespace Nfield.Capi.Client.Core.Business.Models
{
    public interface IQuotaItemFactory
    {
        QuotaItem CreateQuotaItem(ClientData.Survey rawData);
        QuotaItem CreateQuotaItem(ClientData.SamplingPoint rawData);
    }
}

/*
 * Singleton IQuotaItemFactory that keeps an injected JSON converter and passes it only to the
 * sampling point path, because only that QuotaItem constructor serializes data.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;

namespace Nfield.Capi.Client.Core.Business.Models
{
    [Binding(typeof(IQuotaItemFactory), Behavior = BindingBehavior.Singleton)]
    public class QuotaItemFactory : IQuotaItemFactory
    {
        private readonly IJsonConverter _jsonConverter;

        public QuotaItemFactory(IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            _jsonConverter = jsonConverter;
        }

        public QuotaItem CreateQuotaItem(ClientData.Survey rawData)
        {
            return new QuotaItem(rawData);
        }

        public QuotaItem CreateQuotaItem(ClientData.SamplingPoint rawData)
        {
            return new QuotaItem(rawData, _jsonConverter);
        }
    }
}

using Nfield.Capi.Client.Core.Business.Models;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Sets a response code on an address.
    /// </summary>
    public interface ISetResponseCodeFunction : IFunction<AddressIdentifier, SurveyResponseCodeModel, bool>
    {
    }
}

using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Saves the details of an address.
    /// </summary>
    public interface ISaveAddressFunction : IFunction<AddressIdentifier, string, bool>
    {
    }
}

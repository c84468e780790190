using Nfield.Capi.Client.Core.Business.Models;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns the addresses of the current sampling point.
    /// </summary>
    public interface IGetAddressesFunction : IFunction<IEnumerable<AddressItem>>
    {
    }
}

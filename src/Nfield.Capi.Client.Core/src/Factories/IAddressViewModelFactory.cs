/*
 * Two overloads build the same AddressAndQuotaViewModel, from either an AddressViewModel or an
 * Address.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Factories
{
    public interface IAddressViewModelFactory
    {
        AddressAndQuotaViewModel CreateFrom(AddressViewModel addressViewModel);

        AddressAndQuotaViewModel CreateFrom(Address address);
    }
}

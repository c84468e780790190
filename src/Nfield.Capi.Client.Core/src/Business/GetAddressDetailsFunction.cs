/*
 * Returns the details text of the current user's selected address. It returns null when no address
 * is selected or the repository returns no address.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IGetAddressDetailsFunction), Behavior = BindingBehavior.Singleton)]
    public class GetAddressDetailsFunction : IGetAddressDetailsFunction
    {
        private readonly IAddressesRepository _addressesRepository;
        private readonly ICurrentUser _currentUser;

        public GetAddressDetailsFunction(IAddressesRepository addressesRepository, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            _addressesRepository = addressesRepository;
            _currentUser = currentUser;
        }

        public string Execute()
        {
            // A null AddressId returns before any repository lookup. An empty string still goes to
            // the repository.
            if (_currentUser.AddressId == null)
            {
                return null;
            }
            var address = _addressesRepository.GetAddress(_currentUser.AddressId, _currentUser.SamplingPointId, _currentUser.SurveyId);
            return address?.Details;
        }
    }
}

/*
 * Holds bindable address details text and picks the page title from the current user: the edit
 * title when AddressId is set, the new-address title when it is null. Its setter notifies on every
 * assignment, and the logger is tagged with the runtime type.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Maui.App.Resources;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Maui.ViewModels.Address
{
    public class AddressDetailsViewModel : BaseViewModel
    {
        internal readonly ILogger _logger;
        private string _addressDetails;

        public string AddressDetails
        {
            get => _addressDetails;
            set
            {
                _addressDetails = value;
                OnPropertyChanged(nameof(AddressDetails));
            }
        }

        public AddressDetailsViewModel(ILogger logger, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _logger = logger.ForContext(GetType());
            _logger.Debug("AddressDetailsViewModel Contructor");
            Title = currentUser.AddressId != null ? StringResources.address_editor_address_nav_title : StringResources.address_editor_address_nav_title_new;
        }
    }
}

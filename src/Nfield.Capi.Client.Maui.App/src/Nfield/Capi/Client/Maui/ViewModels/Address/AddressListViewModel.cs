/*
 * Turns address items into display values for the shared address list and exposes a toggle whose
 * icon and label follow the base ShowAllAddresses flag. An item with an appointment date gets the
 * calendar icon, the accent color and an appointment summary. Otherwise it keeps the home icon and
 * the default tint, and it gets the new-address text when it has no contacts.
 */
using System.Linq;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels.SharedContent;
using Nfield.Capi.Client.Maui.App.Resources;
using Serilog;

namespace Nfield.Capi.Client.Maui.ViewModels.Address
{
    public class AddressListViewModel : AddressRootListContentViewModel
    {
        internal override string AddressListTitle => StringResources.empty_addresses_list;

        public AddressListViewModel(ILogger logger, ICurrentUser currentUser, IPrepareInterviewingFunction prepareInterviewingFunction, ISettingsManager settingsManager, IDialogs dialogs, ICommandFactory commandFactory, IGetSurveyFunction getSurveyFunction) : base(logger, currentUser, prepareInterviewingFunction, settingsManager, dialogs, commandFactory, getSurveyFunction)
        {
            LoadingText = StringResources.address_loading;
        }

        /// <summary>
        /// Icon and label name the other state: the show-all pair while ShowAllAddresses is false,
        /// and the hide-finished pair while it is true.
        /// </summary>
        public string ShowHideIcon => !ShowAllAddresses ? "ic_action_visibility.png" : "ic_action_visibility_off.png";

        public string ShowHideText => !ShowAllAddresses ? StringResources.addressess_toolbaritem_showall : StringResources.addressess_toolbaritem_hidefinished;

        /// <summary>
        /// Values are positional: title gets the last response description, subtitle is always
        /// empty, description gets the appointment text and description2Line gets the hex
        /// background color.
        /// </summary>
        internal override (string icon, string title, string subtitle, string description, string description2Line) SetItemValues(AddressItem addressItem)
        {
            var appointmentDate = addressItem.AppointmentDate?.ToLocalTime().ToShortDateString();
            var appointmentInfo = addressItem?.Contacts != null && addressItem.Contacts.Any() ? string.Empty : StringResources.address_is_new;
            var backgroundColor = ((Color)Application.Current.Resources["DefaultTintColor"]).ToHex();
            var iconImage = "ic_action_home_work.png";
            var lastResponse = addressItem?.LastResponseCodeDescription ?? string.Empty;
            var pendingResponse = string.Empty;

            // With a start of 09:00 and an end of 10:00 the text reads the appointment label, two
            // spaces, a dash, the short date, then 09:00 - 10:00; a missing end date leaves
            // nothing after the last dash.
            if (!string.IsNullOrEmpty(appointmentDate))
            {
                var startTime = addressItem?.AppointmentDate?.ToLocalTime().ToShortTimeString();
                var endTime = addressItem?.AppointmentEndDate?.ToLocalTime().ToShortTimeString();
                appointmentInfo = string.Concat(StringResources.address_has_appointment, "  -  ", appointmentDate, " ", startTime, " - ", endTime);
                iconImage = "ic_action_today.png";
                backgroundColor = ((Color)Application.Current.Resources["AccentDark"]).ToHex();
            }

            return (iconImage, lastResponse, pendingResponse, appointmentInfo, backgroundColor);
        }
    }
}

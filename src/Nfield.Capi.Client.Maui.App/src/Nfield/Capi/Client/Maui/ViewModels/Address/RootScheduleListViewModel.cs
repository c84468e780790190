/*
 * Schedule flavour of the address root list. It supplies the empty-list title and loading text,
 * and turns each AddressItem into the display tuple the base list renders.
 */
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels.SharedContent;
using Serilog;

namespace Nfield.Capi.Client.Maui.ViewModels.Address
{
    using Resources = Nfield.Capi.Client.Maui.App.Resources;
    public class RootScheduleListViewModel : AddressRootListContentViewModel
    {
        internal override string AddressListTitle => Resources.StringResources.empty_appointments_list;

        public RootScheduleListViewModel(ILogger logger, ICurrentUser currentUser, IPrepareInterviewingFunction prepareInterviewingFunction, ISettingsManager settingsManager, IDialogs dialogs, ICommandFactory commandFactory, IGetSurveyFunction getSurveyFunction) : base(logger, currentUser, prepareInterviewingFunction, settingsManager, dialogs, commandFactory, getSurveyFunction)
        {
            LoadingText = Resources.StringResources.root_schedule_loading;
        }

        /// <summary>
        /// Fills the tuple as: calendar icon, survey name, sampling point name, appointment text,
        /// and the hex of the DefaultTintColor resource in the last slot.
        /// </summary>
        internal override (string icon, string title, string subtitle, string description, string description2Line) SetItemValues(AddressItem addressItem)
        {
            var color = ((Color)Application.Current.Resources["DefaultTintColor"]).ToHex();
            // A null AppointmentDate gives a null date string, so the appointment text stays
            // empty.
            var occurrenceDate = addressItem.AppointmentDate?.ToLocalTime().ToShortDateString();
            var appointmentDesciption = string.Empty;
            var icon = "ic_action_today.png";
            var title = addressItem.SurveyName;
            var description = addressItem.SamplingPointName;
            if (!string.IsNullOrEmpty(occurrenceDate))
            {
                // Times are shown in local time. For example, a date with a start of 09:00 and an
                // end of 10:30 gives "date 09:00 - 10:30". A null end date leaves the text ending
                // in "- ".
                var startTime = addressItem.AppointmentDate?.ToLocalTime().ToShortTimeString();
                var endTime = addressItem.AppointmentEndDate?.ToLocalTime().ToShortTimeString();
                appointmentDesciption = $"{occurrenceDate} {startTime} - {endTime}";
            }
            return (icon, title, description, appointmentDesciption, color);
        }
    }
}

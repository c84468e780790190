/*
 * Builds an ICalendarWrapper from the view model used to create an appointment.
 */
using Nfield.Capi.Client.Forms.ViewModels.SharedContent;
using Nfield.Capi.Client.Forms.ViewModels.Appointments;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views.CustomComponents
{
    public interface ICalendarBuilder
    {
        ICalendarWrapper Build(CreateAppointmentViewModel viewModel);
    }
}

/*
 * Declares the building of a calendar wrapper for the appointment-creation view model.
 */
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.ViewModels.Appointments;
using Plugin.Maui.Calendar.Controls;
using Microsoft.Maui.Controls;

namespace Nfield.Capi.Client.Maui.Views.CustomComponents;

public interface ICalendarBuilder
{
    ICalendarWrapper Build(CreateAppointmentViewModel viewModel);
}

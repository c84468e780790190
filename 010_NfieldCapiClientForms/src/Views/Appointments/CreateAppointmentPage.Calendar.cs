/*
 * Builds the page's appointment calendar: events are first loaded into the view model, and then
 * the calendar builder runs on the main thread with that view model. When the page appears, the
 * creating command runs after a half-second delay.
 */
using System.Threading.Tasks;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Forms.Models.CustomComponents;
using Nfield.Capi.Client.Forms.ViewModels;
using Nfield.Capi.Client.Forms.ViewModels.Appointments;
using Nfield.Capi.Client.Forms.Views.CustomComponents;
using Nfield.Constants;
using TordeRia.Nfield.Interviewing.Contracts.Shared;
using TordeRia.Nfield.InterviewProcess.Contracts;
using TordeRia.Utilities.Core;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.Appointments
{
    public partial class CreateAppointmentPage : ContentPage
    {
        private async Task<ICalendarWrapper> OnCreatingCommand()
        {
            _logger.Debug("Executing CreatingCommand");
            ICalendarWrapper calendarWrapper = null;
            _viewModel.LoadCalendarEvents(_getAppointmentsFunction);
            // Awaiting the main-thread invoke ensures calendarWrapper is assigned before it is
            // returned; resuming then stays on the captured context.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                calendarWrapper = _calendarBuilder.Build(_viewModel);
            }).ConfigureAwait(true);
            return calendarWrapper;
        }

        private async Task OnAppearingLocal()
        {
            // The command runs only after this 500 ms pause, with no parameter.
            await Task.Delay(500).ConfigureAwait(true);
            CreatingCommand.Execute(null);
        }
    }
}

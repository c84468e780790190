/*
 * Holds the location validation page's callbacks. Going back stops location through the view
 * model. Saving runs the save function on the interview location context, then pops the page and
 * hands back a ViewResult built from the save outcome.
 */
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Forms.Helpers;
using Nfield.Capi.Client.Forms.Navigation;
using Nfield.Capi.Client.Forms.ViewModels.Location;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.Location
{
    public partial class LocationValidationViewPage : ContentPage
    {
        private void OnBackCallback(object arg)
        {
            _viewModel.StopLocation();
        }

        private async void OnSaveInterviewLocationCommand(InterviewLocationContext locationContext)
        {
            _logger.Debug($"Executing Save Interview Location");

            var resutlCommandEecution = _saveInterviewLocationContextFunction.Execute(locationContext);

            // A true result gives Successful with "Location Saved"; false gives Error with "Error
            // Saving Location".
            var viewResult =
                new Models.ViewResult(resutlCommandEecution ? Models.ViewResultType.Successful : Models.ViewResultType.Error,
                    resutlCommandEecution ? "Location Saved" : "Error Saving Location");

            // Nothing follows the await, so resuming off the original context with
            // ConfigureAwait(false) touches no further code.
            await _mainNavigationPage.PopAsync(viewResult, true).ConfigureAwait(false);
        }
    }
}

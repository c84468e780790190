/*
 * Decides whether the location validation screen must be shown, from the survey's validation flag,
 * the required accuracy and the stored location data.
 */
using Newtonsoft.Json.Linq;

using Nfield.Capi.Client.Core.CmdletParameters;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("ShowLocationValidationScreen")]
    internal sealed class ShowLocationValidationScreenCmdlet : CmdletWithResultBase<bool, ShowLocationValidationScreenParameters>
    {
        protected override bool Execute(ShowLocationValidationScreenParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            if (!parameters.RequiresLocationValidation)
            {
                return false;
            }

            // A required accuracy of 0 always shows the screen, before any location data is
            // examined.
            if (parameters.RequiredAccuracy == 0)
            {
                // safe switch
                return true;
            }

            // Missing location data or a missing accuracy key both lead to showing the screen.
            if (parameters.LocationData == null)
            {
                return true;
            }

            var accuracyJson = parameters.LocationData["accuracy"];
            if (accuracyJson == null)
            {
                return true;
            }

            var accuracy = default(float);
            // Example: required 50 and accuracy "12.5" gives false; "80", or a value that does not
            // parse, gives true. The parse uses the current culture.
            if (float.TryParse(accuracyJson.ToString(), out accuracy))
            {
                if (accuracy <= parameters.RequiredAccuracy)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

/*
 * Decides whether the location validation screen is shown, returning true to show it. It is never
 * shown when validation is off. Otherwise it is shown when the required accuracy is zero, when no
 * location is stored, or when the stored accuracy is missing, unparsable or larger than required.
 */
using Nfield.Capi.Client.Core.CmdletParameters;
using TordeRia;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition(CmdletTokens.ShowLocationValidationScreen)]
    internal sealed class ShowLocationValidationScreenCmdlet : CmdletWithResultBase<bool, ShowLocationValidationScreenParameters>
    {
        protected override bool Execute(ShowLocationValidationScreenParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            if (!parameters.RequiresLocationValidation)
            {
                return false;
            }

            if (parameters.RequiredAccuracy == 0)
            {
                return true;
            }

            if (parameters.LocationData == null)
            {
                return true;
            }

            // Get the accuracy of the stored location data
            float locationAccuracy;
            var locationAccuracyJToken = parameters.LocationData["accuracy"];
            if (locationAccuracyJToken == null || !float.TryParse(locationAccuracyJToken.ToString(), out locationAccuracy))
            {
                // Error reading accuracy
                return true;
            }

            // Example: required 50 with stored 30 gives false, and stored 80 gives true. A stored
            // value equal to the requirement also counts as accurate enough.
            if (locationAccuracy <= parameters.RequiredAccuracy)
            {
                // Accuracy of stored location data is high enough -> don't show location screen
                return false;
            }

            return true;
        }
    }
}

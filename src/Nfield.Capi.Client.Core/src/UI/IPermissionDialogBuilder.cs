/*
 * Shows a permission dialog of a given type for the listed permissions and request id.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.UI
{
    public interface IPermissionDialogBuilder
    {
        void ShowDialog(RequestPermissionDialogType requestDialogType, IEnumerable<string> requiredRequestPermissions, int requestPermissionId);
    }
}

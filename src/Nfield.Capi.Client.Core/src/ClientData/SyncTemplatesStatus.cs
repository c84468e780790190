/*
 * Two flags telling whether an app reboot or a service reboot is needed.
 */
namespace Nfield.Capi.Client.Core.ClientData
{
    public class SyncTemplatesStatus
    {
        public bool AppRebootNeeded { get; set; }
        public bool ServiceRebootNeeded { get; set; }
    }
}

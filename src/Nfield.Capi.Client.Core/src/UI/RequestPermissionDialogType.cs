/*
 * Permission dialog kinds with fixed values; None is zero and so the default.
 */
namespace Nfield.Capi.Client.Core.UI
{
    public enum RequestPermissionDialogType
    {
        None = 0,
        Retry = 1,
        NeverAsk = 2
    }
}

/*
 * Lists three navigation targets: None, Quota and Interviewing.
 */
namespace Nfield.Capi.Client.Forms.ViewModels.SharedContent
{
    public enum NavigationTarjet
    {
        None,
        Quota,
        Interviewing
    }
}

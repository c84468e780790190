/*
 * Names the target of a navigation from shared content: none, quota or interviewing.
 */
namespace Nfield.Capi.Client.Maui.ViewModels.SharedContent;

public enum NavigationTarjet
{
    None,
    Quota,
    Interviewing
}

/*
 * Maps NavigationItemId values to NavigationPage instances in both directions and disposes a given
 * WebUI page on request.
 */
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Services;
using Nfield.Capi.Client.Maui.ViewModels.Quota;
using Microsoft.Maui.Controls;
using Nfield.Capi.Client.UI.Pages;

namespace Nfield.Capi.Client.Maui.Views;

public interface INavigationPagesList
{
    NavigationPage GetPage(NavigationItemId key);
    NavigationItemId GetKey(NavigationPage value);
    void  DisposeWebUIPage(NavigationPage curentPage);
}

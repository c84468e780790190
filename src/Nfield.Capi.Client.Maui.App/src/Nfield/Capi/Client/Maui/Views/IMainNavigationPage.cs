/*
 * Declares the main navigation surface: navigating to and pushing pages by NavigationItemId,
 * popping with a ViewResult, showing alerts and action sheets, toggling a page's navigation bar
 * and the IsPresented flag.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nfield.Capi.Client.Maui.Models;

namespace Nfield.Capi.Client.Maui.Views;

public interface IMainNavigationPage
{
    Task NavigateTo(NavigationItemId pageId, object parameters);
    Task NavigateTo(NavigationItemId pageId);
    Task PushAsync(NavigationItemId pageId, bool modal, object parameters);
    Task PushAsync(NavigationItemId pageId, bool modal);
    Task PopAsync(ViewResult result, bool modal);
    bool IsPresented { get; set; }
    Task DisplayAlert(string tittle, string text, string buttonCancel);
    /// <summary>
    /// The two-button overload returns the choice as a bool; the one-button overload returns
    /// nothing.
    /// </summary>
    Task<bool> DisplayAlert(string tittle, string text, string buttonOk, string buttonCancel);
    Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);
    void SetHasNavigationBar(BindableObject page, bool value);
    /// <summary>
    /// Only a getter is declared, so callers change the dictionary's contents but cannot replace
    /// it.
    /// </summary>
    Dictionary<NavigationItemId, object> RootPageNavigationStack { get; }
}

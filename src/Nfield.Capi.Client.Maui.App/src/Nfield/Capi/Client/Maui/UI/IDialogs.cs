/*
 * Declares the app's modal prompts for network, permission, privacy-policy, sign-in retry,
 * ongoing-interview, exit and reboot cases. It also inherits the toast methods of INotifications.
 */
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Nfield.Capi.Client.Core.Providers;

using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.Views;
using Nfield.Constants.Shared;
using Plugin.Maui.Calendar.Converters;

namespace Nfield.Capi.Client.Maui.UI;

public interface IDialogs : INotifications
{
    Task ShowNetworkServerRequired();
    Task ShowPermissionsRequired();
    Task ShowChinaPermissionsRequired();
    Task ShowChinaPrivacyPolicy();
    Task ShowPermissionsGoSettings();
    /// <summary>
    /// Only these two prompts return a bool to the caller.
    /// </summary>
    Task<bool> ShowRetrySignInOnServer();
    Task<bool> ShowOngoingInterview();
    /// <summary>
    /// These two are synchronous and return nothing that can be awaited.
    /// </summary>
    void ShowExit();
    void ShowAppNeedsToReboot();
    Task ShowOkDialogWithText(string caption, string text);
}

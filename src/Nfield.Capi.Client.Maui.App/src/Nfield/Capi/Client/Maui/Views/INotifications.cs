/*
 * Declares toast messages: one without a duration, one with a duration, and an awaitable one.
 */
using Nfield.Capi.Client.Maui.Models;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;

namespace Nfield.Capi.Client.Maui.Views;

public interface INotifications
{
    public void ShowToast(string message);
    public void ShowToast(string message, ToastDuration toastDuration);
    public Task ShowToastAsync(string message, ToastDuration toastDuration);
}

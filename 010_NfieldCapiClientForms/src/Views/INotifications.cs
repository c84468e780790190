/*
 * Shows toast messages, either at a default position or at a given ToastPosition.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Forms.Views
{
    public interface INotifications
    {
        void ShowToast(string message);
        void ShowToast(string message, BaseContentView.ToastPosition position);
    }
}

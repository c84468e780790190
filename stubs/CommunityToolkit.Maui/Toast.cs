// Stand-in for CommunityToolkit.Maui's toast (CommunityToolkit.Maui.Alerts.Toast,
// CommunityToolkit.Maui.Core.IToast and ToastDuration). There is no device screen here: a shown
// toast goes to the Shown event, where a host that draws the screen shows it (for its Duration),
// or else to the console.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long,
    }

    public interface IToast : IDisposable
    {
        string Text { get; }
        ToastDuration Duration { get; }
        double TextSize { get; }
        Task Show(CancellationToken token = default);
        Task Dismiss(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast : IToast
    {
        /// <summary>Raised when a toast is shown, with the toast.</summary>
        public static event EventHandler<IToast> Shown;

        public string Text { get; init; } = string.Empty;
        public ToastDuration Duration { get; init; } = ToastDuration.Short;
        public double TextSize { get; init; } = 14;

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
            new Toast { Text = message ?? string.Empty, Duration = duration, TextSize = textSize };

        /// <summary>Shows the toast and returns; it goes away by itself after its duration.</summary>
        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            var handler = Shown;
            if (handler != null)
            {
                handler(null, this);
            }
            else
            {
                Console.WriteLine("[toast] " + Text);
            }
            return Task.CompletedTask;
        }

        public Task Dismiss(CancellationToken token = default) => Task.CompletedTask;

        public void Dispose()
        {
        }
    }
}

/*
 * Wraps an explicit intent that starts SettingsActivity, created from the application context.
 */
namespace Nfield.Capi.Client.Intents
{
    using Android.App;
    using Android.Content;

    using Nfield.Capi.Client.Core.Android;

    using System.Diagnostics.CodeAnalysis;

    using TordeRia.DependencyInjection;

    [Binding(typeof(ISettingsLauncherIntent))]
    public class SettingsLauncherIntent : IntentWrapper, ISettingsLauncherIntent
    {
        /// <summary>
        /// The new Intent is handed to the base constructor and not disposed here, hence the
        /// suppressed warning.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public SettingsLauncherIntent()
            : base(new Intent(Application.Context, typeof(SettingsActivity)))
        {
        }
    }
}

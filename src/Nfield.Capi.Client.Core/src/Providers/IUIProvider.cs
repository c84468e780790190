/*
 * Contract for platform UI: access to the current page's parameters, dialogs that report the
 * pressed button by invoking the matching callback, and a way to open the GPS settings screen.
 */
namespace Nfield.Capi.Client.Core.Providers
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Newtonsoft.Json.Linq;

    public interface IUIProvider
    {
        /// <summary>
        /// The property is settable, so the whole parameter object can be replaced; the analysis
        /// warning about settable collection properties is suppressed.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        JObject CurrentPageParameters { get; set; }

        void ShowDialog(string title, string message, string positiveButtonText, string neutralButtonText, string negativeButtonText, Action positiveAction, Action neutralAction, Action negativeAction);

        void ShowVerticalDialog(string title, string message, string positiveButtonText, string neutralButtonText, string negativeButtonText, Action positiveAction, Action neutralAction, Action negativeAction);

        void ShowWarningDialog(string title, string message, string okButtonText, string cancelButtonText, Action okAction, Action cancelAction);

        void ShowInfoDialog(string title, string message, string okButtonText, Action okAction);

        void ShowGpsSettingsScreen();
    }
}

/*
 * Shows Android alert dialogs and opens the system location settings on behalf of shared client
 * code, passing button choices back through Action callbacks. Each dialog method builds an
 * AlertDialog.Builder inside Activity.RunOnUiThread, so it can be called from any thread and
 * returns before the dialog appears. The builder is disposed in a finally block after Show, while
 * the shown dialog stays on screen. CurrentPageParameters holds the parameters of the current
 * page, which NavigationProvider assigns before each navigation that carries them.
 */
namespace Nfield.Capi.Client.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using global::Android.App;
    using global::Android.Content;
    using TordeRia;
    using Newtonsoft.Json.Linq;
    using Providers;

    public class AndroidUIProvider : IUIProvider
    {
        /// <summary>
        /// Hosts every dialog and is used both to reach the UI thread and to start the settings
        /// screen.
        /// </summary>
        private readonly Activity _activity;

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public JObject CurrentPageParameters { get; set; }

        public AndroidUIProvider(Activity activity)
        {
            // Rejecting a null activity here makes the failure show at construction rather than at
            // the first dialog.
            Ensure.ArgumentNotNull(activity, "activity");
            _activity = activity;
        }

        public void ShowDialog(string title, string message, string positiveButtonText, string neutralButtonText, string negativeButtonText, Action positiveAction, Action neutralAction, Action negativeAction)
        {
            // The lambda captures all the arguments, so the caller's thread is not blocked while
            // the dialog is built and shown.
            _activity.RunOnUiThread(
                () =>
                    {
                        var alert = new AlertDialog.Builder(_activity);
                        try
                        {
                            // A null or empty title or message is left out, so the dialog shows no
                            // empty header or body.
                            if (!string.IsNullOrEmpty(title))
                            {
                                alert.SetTitle(title);
                            }
                            if (!string.IsNullOrEmpty(message))
                            {
                                alert.SetMessage(message);
                            }
                            // Each button invokes its matching Action when clicked, and the click
                            // listener runs on the UI thread; all three buttons are always added,
                            // whatever text they are given.
                            alert.SetPositiveButton(positiveButtonText, (sender, args) => positiveAction.Invoke())
                                 .SetNeutralButton(neutralButtonText, (sender, args) => neutralAction.Invoke())
                                 .SetNegativeButton(negativeButtonText, (sender, args) => negativeAction.Invoke())
                                .Show();
                        }
                        finally
                        {
                            // Runs whether or not Show threw, releasing the builder's managed
                            // wrapper once the dialog has been created from it.
                            if (alert != null)
                            {
                                alert.Dispose();
                            }
                        }
                    });
        }

        public void ShowVerticalDialog(
            string title, 
            string message, 
            string positiveButtonText, 
            string neutralButtonText, 
            string negativeButtonText,
            Action positiveAction,
            Action neutralAction,
            Action negativeAction)
        {
            // The fixed order makes the list position pick the action: row 0 runs positiveAction,
            // row 1 neutralAction, row 2 negativeAction, so tapping the second row runs
            // neutralAction.
            string[] dialogItems = new[] { positiveButtonText, neutralButtonText, negativeButtonText };
            _activity.RunOnUiThread(
                () =>
                    {
                        var alert = new AlertDialog.Builder(_activity);
                        try
                        {
                            // Unlike the other dialogs, the title is set without checking for null
                            // or empty.
                            alert.SetTitle(title);
                            alert.SetItems(dialogItems, (sender, args) => 
                                {
                                    // args.Which is the zero-based index of the tapped row; any
                                    // other value runs nothing.
                                    switch (args.Which)
                                    {
                                        case 0:
                                            positiveAction.Invoke();
                                            break;
                                        case 1:
                                            neutralAction.Invoke();
                                            break;
                                        case 2:
                                            negativeAction.Invoke();
                                            break;
                                    }
                                }).Show();
                        }
                        finally
                        {
                            if (alert != null)
                            {
                                alert.Dispose();
                            }
                        }
                    });
        }

        public void ShowWarningDialog(string title, string message, string okButtonText, string cancelButtonText, Action okAction, Action cancelAction)
        {
            _activity.RunOnUiThread(
                () =>
                    {
                        var alert = new AlertDialog.Builder(_activity);
                        try
                        {
                            if (!string.IsNullOrEmpty(title))
                            {
                                alert.SetTitle(title);
                            }
                            // The message is always set, without the emptiness check that
                            // ShowDialog applies, and only OK and cancel buttons are offered.
                            alert.SetMessage(message)
                                 .SetPositiveButton(okButtonText, (sender, args) => okAction.Invoke())
                                 .SetNegativeButton(cancelButtonText, (sender, args) => cancelAction.Invoke())
                                .Show();
                        }
                        finally
                        {
                            if (alert != null)
                            {
                                alert.Dispose();
                            }
                        }
                    });
        }

        public void ShowInfoDialog(string title, string message, string okButtonText, Action okAction)
        {
            _activity.RunOnUiThread(
                () =>
                {
                    var alert = new AlertDialog.Builder(_activity);
                    try
                    {
                        if (!string.IsNullOrEmpty(title))
                        {
                            alert.SetTitle(title);
                        }
                        // A single button is offered, so the only callback this dialog can produce
                        // is okAction.
                        alert.SetMessage(message)
                                .SetPositiveButton(okButtonText, (sender, args) => okAction.Invoke())
                            .Show();
                    }
                    finally
                    {
                        if (alert != null)
                        {
                            alert.Dispose();
                        }
                    }
                });
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public void ShowGpsSettingsScreen()
        {
            // This is the standard Android intent action string for the location source settings
            // screen.
            const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
            // Request code 0 is what the activity's result callback will receive when the user
            // returns; the Intent is handed to Android and not disposed, which is what the CA2000
            // suppression covers.
            this._activity.StartActivityForResult(new Intent(ActionLocationSourceSettings), 0);
        }
    }
}

/*
 * A FragmentActivity base that writes an Information log entry for each lifecycle callback and
 * then calls the base class. The logger is created in the constructor with the runtime type as
 * context, so subclasses log under their own type name. OnDestroy instead writes a Debug line
 * straight to the Android log. Any error there is swallowed, and base.OnDestroy still runs in the
 * finally block.
 */
namespace Nfield.Capi.Client
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Android.App;
    using Android.OS;
    using AndroidX.Fragment.App;
    using Nfield.Capi.Client.Forms.Core.Logging;
    using Nfield.Capi.Client.UI.VideoView;
    using Nfield.Capi.Client.Media;
    using Serilog;

    /// <summary>
    /// Lifecycle logging media player activity.
    /// </summary>
    public class LifecycleLoggingMediaPlayerActivity : FragmentActivity
    {
        protected ILogger Log { get; }

        public LifecycleLoggingMediaPlayerActivity()
        {
            // Set in the constructor rather than in OnCreate, so the logger exists before the
            // first lifecycle callback logs.
            this.Log = Logger.Instance.ForContext(this.GetType());
        }

        private void LogLifecyleStateChange(string eventName)
        {
            // FormattableString.Invariant formats the event name with the invariant culture, so
            // the message text does not change with device locale.
            this.Log.Information(FormattableString.Invariant(
                    $"Activity lifecycle state changed, executing event: {eventName}"));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.LogLifecyleStateChange(nameof(this.OnCreate));

            base.OnCreate(savedInstanceState);
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            this.LogLifecyleStateChange(nameof(this.OnPostCreate));

            base.OnPostCreate(savedInstanceState);
        }

        protected override void OnStart()
        {
            this.LogLifecyleStateChange(nameof(this.OnStart));

            base.OnStart();
        }

        protected override void OnResume()
        {
            this.LogLifecyleStateChange(nameof(this.OnResume));

            base.OnResume();
        }

        protected override void OnPostResume()
        {
            this.LogLifecyleStateChange(nameof(this.OnPostResume));

            base.OnPostResume();
        }

        protected override void OnPause()
        {
            this.LogLifecyleStateChange(nameof(this.OnPause));

            base.OnPause();
        }

        protected override void OnStop()
        {
            this.LogLifecyleStateChange(nameof(this.OnStop));

            base.OnStop();
        }

        protected override void OnDestroy()
        {
            try
            {
                var type = this.GetType();
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Debug, type.FullName, nameof(this.OnDestroy));
            }
            catch
            {
            }
            finally
            {
                base.OnDestroy();
            }
        }

        protected override void OnRestart()
        {
            this.LogLifecyleStateChange(nameof(this.OnRestart));

            base.OnRestart();
        }
    }
}

using System;
using System.Runtime.CompilerServices;
using Android.OS;
using AndroidX.Fragment.App;
using Nfield.Capi.Client.Maui.Core.Logging;
using Serilog;
using Android.Content;

namespace Nfield.Capi.Client;

/// <summary>
/// Class that extends <see cref="FragmentActivity"/> and logs to Serilog the lifecycle state changes
/// </summary>
[Android.App.Activity(Label = "LifecycleLoggingMediaPlayer",
	ConfigurationChanges = Android.Content.PM.ConfigChanges.Mnc | Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden |
	Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.ScreenSize,
	SoftInputMode = Android.Views.SoftInput.StateVisible, MainLauncher = false)]
public class LifecycleLoggingMediaPlayerActivity : FragmentActivity
{
	protected ILogger Log { get; }

	public LifecycleLoggingMediaPlayerActivity()
	{
		// GetType() gives the runtime type, so a subclass logs under its own name.
		Log = Logger.Instance.ForContext(GetType());
	}

	// * Log the state function that was selected
	private void LogLifecyleStateChange(string eventName)
	{
		// Invariant formatting keeps the message culture-independent.
		Log.Information(System.FormattableString.Invariant($"Activity lifecycle state changed, executing event: {eventName}"));
	}

	#region State methods --------------------------------------------------------------------------

	// * Called when the activity is first created, and persisted state is available.
	protected override void OnCreate(Bundle? savedInstanceState)
	{
		// Each override logs before calling base, so the entry is written even if the base call
		// throws.
		LogLifecyleStateChange(nameof(OnCreate));
		base.OnCreate(savedInstanceState);
	}

	// * Called when activity start-up is complete, after OnStart.
	protected override void OnPostCreate(Bundle? savedInstanceState)
	{
		LogLifecyleStateChange(nameof(OnPostCreate));
		base.OnPostCreate(savedInstanceState);
	}

	// * Called when the activity is becoming visible to the user, after being created, or stopped and restarted.
	protected override void OnStart()
	{
		LogLifecyleStateChange(nameof(OnStart));
		base.OnStart();
	}

	// * Called after 'OnPause', the android system often jumps between 'OnPause' and 'OnResume' immediately after each other
	protected override void OnResume()
	{
		LogLifecyleStateChange(nameof(OnResume));
		base.OnResume();
	}

	/// <summary>
	/// Called after OnResume once the activity's own resume handling has finished.
	/// </summary>
	protected override void OnPostResume()
	{
		LogLifecyleStateChange(nameof(OnPostResume));
		base.OnPostResume();
	}

	// * The activity may have finished, or its window may have changed and the OnResume state will not be called.
	protected override void OnPause()
	{
		LogLifecyleStateChange(nameof(OnPause));
		base.OnPause();
	}

	// * The activity is no longer visible to the user.
	protected override void OnStop()
	{
		LogLifecyleStateChange(nameof(OnStop));
		base.OnStop();
	}

	// * The final call you receive before your activity is destroyed.
	protected override void OnDestroy()
	{
		try
		{
			// Writes straight to the Android log instead of Serilog, and any failure is swallowed
			// so that base.OnDestroy always runs.
			Android.Util.Log.WriteLine(Android.Util.LogPriority.Debug, this.GetType().FullName, nameof(OnDestroy));
		}
		catch
		{ }

		finally
		{
			// Must always run, or Android throws SuperNotCalledException.
			base.OnDestroy();
		}
	}

	// * Called after OnStop when the current activity is being re-displayed to the user (the user has navigated back to it).
	protected override void OnRestart()
	{
		LogLifecyleStateChange(nameof(OnRestart));
		base.OnRestart();
	}

	#endregion
}

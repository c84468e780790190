/*
 * Sends telemetry events, exceptions and traces to Application Insights through
 * TelemetryClientProvider.Client, turning app state into dictionaries of string properties.
 * Callers stage interview values with PushEventTrackInfo. TrackStartInterview later pulls and
 * removes them, so each staged value is reported at most once, and the StartInterview entry must
 * be pushed before that event can fire. Memory figures, transfer sizes and sync durations are
 * bucketed into 5 MB or 15 second steps before they are sent. Settings and environment data come
 * from services resolved lazily on first use. InitAppInsights replaces the telemetry configuration
 * when given a new connection string and keeps that string in secure storage.
 */
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Logic.Services.TrackingService;
using Nfield.Capi.Client.Maui.Core.Logging.AppInsights;
using TordeRia;
using TordeRia.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EventInfo = Nfield.Capi.Client.Core.Logging.EventInfo;

namespace Nfield.Capi.Client.Maui.Core.Logging;

/// <summary>
/// Registered as a singleton, so values staged in _eventTrackInfo stay there between the push and
/// pull calls.
/// </summary>
[BindingAttribute(typeof(IAppCenterEventTraker), Behavior = BindingBehavior.Singleton)]
public class AppCenterEventTraker : IAppCenterEventTraker
{
    private ISettingsManager _settingsManager;

    /// <summary>
    /// Resolved from DependencyResolverProvider.Current on first access and cached in the field
    /// afterwards, so the resolver must be set up before any tracking method reads settings.
    /// </summary>
    private ISettingsManager SettingsManager => _settingsManager ?? (_settingsManager = DependencyResolverProvider.Current.Resolve<ISettingsManager>());

    private IEnvironmentFuncs _environmentFuncs;

    /// <summary>
    /// Uses the same lazy resolve-and-cache pattern as SettingsManager and is read only by
    /// TrackStartApp for its memory figures.
    /// </summary>
    private IEnvironmentFuncs EnvironmentFuncs => _environmentFuncs ?? (_environmentFuncs = DependencyResolverProvider.Current.Resolve<IEnvironmentFuncs>());

    #region Constants

    /// <summary>
    /// These strings are the event names and property keys as they appear in the telemetry, so
    /// renaming one changes what is reported.
    /// </summary>
    private const string SyncingMSG = "Syncing";
    private const string StackTraceMSG = "Stack Trace";
    private const string SyncModeMSG = "Sync Mode";
    private const string DownloadSizeMSG = "Download Size Ranges in Mb";
    private const string UploadedSizeMSG = "Uploaded Size Ranges in Mb";
    private const string SynctimeRangeInSeconds = "Sync Time Ranges in seconds";

    private const string StartAppPerformance = "Start App Performance";
    private const string InternetConnection = "Internet Connection";
    private const string StartAppSettings = "Start App Settings";
    private const string Location = "Location";
    private const string TimeInDotFiveRanges = "Time in 0.5s ranges";
    private const string GCMemoryAllocated = "GC Memory Allocated";
    private const string AndroidMemoryAllocated = "Android Memory Allocated";
    private const string UiUsage = "UI Usage";
    private const string Usage = "Usage";
    private const string TotalMemory = "Total Memory";
    private const string SyncDb = "Sync DB";
    private const string DeviceSignIn = "Device Sign In";
    private const string HasDeviceId = "Has Device Id";
    private const string DisplayPrevAddress = "Display the previously used address";
    private const string LogLevel = "Log Level";
    private const string MemoryAllocated = "Memory Allocated";

    private const string IsResuming = "Is Resuming";
    private const string IsTest = "Is Test";
    private const string HasWorkPackage = "Has Work Package";
    private const string HasQuota = "Has Quota";
    private const string HasAddress = "Has Address";

    private const string StartInterview = "Start interview";
    private const string SurveyId = "Survey Id";

    /// <summary>
    /// MbRange and SecondsRange set the width of the reported ranges, and OneMillion scales byte
    /// counts down to megabytes.
    /// </summary>
    private const double Multiplier = 1d;
    private const double MbRange = 5d;
    private const double SecondsRange = 15d;
    private const double OneMillion = 1000000d;
    #endregion

    /// <summary>
    /// Staging store keyed by EventInfo. Values are boxed and read back with `as` casts, so a value
    /// of the wrong type reads as null.
    /// </summary>
    private readonly IDictionary<EventInfo, object> _eventTrackInfo = new Dictionary<EventInfo, object>();

    /// <summary>
    /// Inserts or overwrites, so pushing the same key twice keeps only the last value.
    /// </summary>
    public void PushEventTrackInfo(EventInfo key, object value)
    {
        if (_eventTrackInfo.ContainsKey(key))
        {
            _eventTrackInfo[key] = value;
        }
        else
        {
            _eventTrackInfo.Add(key, value);
        }
    }

    /// <summary>
    /// Reads and removes the value in one step, and returns null when the key was never pushed or
    /// was already pulled.
    /// </summary>
    private object PullEventTrackInfo(EventInfo key)
    {
        if (_eventTrackInfo.ContainsKey(key))
        {
            var item = _eventTrackInfo[key];
            _eventTrackInfo.Remove(key);
            return item;
        }

        return null;
    }

    /// <inheritdoc />
    public Task SetAllEnabledAsync(bool enabled)
    {
        // Completes at once without changing any state.
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public void TrackCrash(Exception exception, IDictionary<string, string> properties, params Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] attachments)
    {
        // Unlike TrackException, this flushes the client right after sending.
        TelemetryClientProvider.Client.TrackException(exception, properties);
        TelemetryClientProvider.Client.Flush();
    }

    /// <inheritdoc />
    public void TrackException(Exception exception, IDictionary<string, string> properties)
    {
        TelemetryClientProvider.Client.TrackException(exception, properties);
    }

    /// <inheritdoc />
    public void TrackEvent(string name, IDictionary<string, string> properties)
    {
        TelemetryClientProvider.Client.TrackEvent(name, properties);
    }

    /// <inheritdoc />
    public async void TrackStartApp()
    {
        // Both figures are divided by OneMillion and rounded to a multiple of 5. For example,
        // 123,400,000 gives 123.4 / 5 = 24.68, which rounds to 25 and is reported as 125.
        var (memoryAllocated, totalMemory) = EnvironmentFuncs.GetMemoryInfo();

        // GC memory uses Ceiling rather than Round, so any non-zero amount reports at least 5. For
        // example, 1,200,000 bytes gives 1.2 / 5 = 0.24, which rounds up to 1 and is reported as
        // 5.
        var gcMemoryAllocated = Ceiling(GC.GetTotalMemory(false) / OneMillion, MbRange);
        var memoryAllocatedRound = Round((memoryAllocated) / OneMillion, MbRange);
        var totalMemoryRound = Round((totalMemory) / OneMillion, MbRange);

        // Awaited before either event is built, so both events are sent only after the permission
        // check has finished.
        var locationEnabled = await GetLocationEnabled();
        TrackEvent(StartAppPerformance, new Dictionary<string, string>
        {
            {InternetConnection , (Connectivity.NetworkAccess == NetworkAccess.Internet).ToOnOff()},
            { Location, locationEnabled.ToOnOff()},
            {GCMemoryAllocated, gcMemoryAllocated.ToString()},
            {AndroidMemoryAllocated, memoryAllocatedRound.ToString()},
            {TotalMemory, totalMemoryRound.ToString()}
        });

        // HasDeviceId and DisplayPrevAddress are computed from string.IsNullOrEmpty on the stored
        // setting, and LogLevel is sent as the raw setting string.
        TrackEvent(StartAppSettings, new Dictionary<string, string>
        {
            {SyncDb, SettingsManager.GetBool(SettingKey.ConfirmToStartSyncWhenDeviceIsArmed).ToOnOff()},
            {DeviceSignIn, SettingsManager.GetBool(SettingKey.IsDeviceSignIn).ToOnOff()},
            {HasDeviceId, string.IsNullOrEmpty(SettingsManager.GetSetting(SettingKey.EditDeviceId)).ToYesNo()},
            {DisplayPrevAddress, string.IsNullOrEmpty(SettingsManager.GetSetting(SettingKey.LastWorkingAddress)).ToYesNo()},
            {LogLevel, SettingsManager.GetSetting(SettingKey.LoggingValue)},
        });
    }

    /// <inheritdoc />
    public async void TrackStartInterview()
    {
        // Only a boxed DateTime pushed under StartInterview passes this cast. Anything else leaves
        // time null, and nothing is tracked.
        var time = PullEventTrackInfo(EventInfo.StartInterview) as DateTime?;
        // Needed for Multiple calls for TrackStartInterview that lead to Nullreference
        if (time.HasValue)
        {
            // Every value is pulled, and so removed, here, which clears these keys before the next
            // interview.
            var surveyId = PullEventTrackInfo(EventInfo.SurveyId) ?? string.Empty;
            var isResuming = PullEventTrackInfo(EventInfo.IsResuming) as bool?;
            var isTest = PullEventTrackInfo(EventInfo.IsTest) as bool?;
            var hasWorkPackage = PullEventTrackInfo(EventInfo.HasWorkPackage) as bool?;
            var hasQuota = PullEventTrackInfo(EventInfo.HasQuota) as bool?;
            var hasAddress = PullEventTrackInfo(EventInfo.HasAddress) as bool?;

            // A missing baseline counts as 0, so the reported difference is then the whole current
            // GC heap size.
            var memoryAllocated = (PullEventTrackInfo(EventInfo.MemoryAllocated) as long?) ?? 0;
            var totalMemory = GC.GetTotalMemory(false);
            // For example, 40,000,000 now minus a 32,000,000 baseline is 8 MB. Then 8 / 5 = 1.6
            // rounds to 2, which is reported as 10; a negative difference gives a negative bucket.
            var differenceMemory = Round((totalMemory - memoryAllocated) / OneMillion, MbRange);

            // Whole seconds between the pushed time and DateTime.UtcNow, truncated by the cast, so
            // 12.9 s becomes 12.
            var differenceTime = (int)(DateTime.UtcNow - time.Value).TotalSeconds;

            var locationEnabled = await GetLocationEnabled();
            TrackEvent(StartInterview, new Dictionary<string, string>
            {
                {InternetConnection , (Connectivity.NetworkAccess == NetworkAccess.Internet).ToOnOff()},
                {Location, locationEnabled.ToOnOff()},

                {TimeInDotFiveRanges, differenceTime.ToString()},
                {MemoryAllocated , differenceMemory.ToString()},

                {IsResuming , isResuming.ToYesNo()},
                {IsTest , isTest.ToYesNo() },
                {HasWorkPackage , hasWorkPackage.ToYesNo() },
                {HasQuota , hasQuota.ToYesNo() },
                {HasAddress , hasAddress.ToYesNo() },

                {SurveyId,surveyId.ToString() },
            });
        }
    }

    /// <summary>
    /// Returns true only when the when-in-use location permission is Granted. Any other status, or
    /// any exception thrown by the check, gives false.
    /// </summary>
    private static async Task<bool> GetLocationEnabled()
    {
        var locationEnabled = true;
        try
        {
            // ConfigureAwait(true) resumes on the captured context after the check.
            if (await new Permissions.LocationWhenInUse().CheckStatusAsync().ConfigureAwait(true) != PermissionStatus.Granted)
            {
                locationEnabled = false;
            }
        }
        catch
        {
            locationEnabled = false;
        }

        return locationEnabled;
    }

    /// <inheritdoc />
    public void TrackSyncEvent(SyncParameters syncParameters, SyncResult syncResult)
    {
        // GetSyncProps maps this stored performance-level string to a mode name.
        var syncModeMsg = SettingsManager.GetSetting(SettingKey.SyncPerformanceLevel);
        var properties = GetSyncProps(syncParameters, syncResult, syncModeMsg);

        // Syncs that carry an exception are sent through TrackCrash, which also flushes; all
        // others are sent as the Syncing event.
        if (syncResult.Exception != null)
        {
            TrackCrash(syncResult.Exception, properties);
        }
        else
        {
            TrackEvent(AppCenterEventTraker.SyncingMSG, properties);
        }

        TelemetryClientProvider.Client.FlushAsync(CancellationToken.None);
    }

    private Dictionary<string, string> GetSyncProps(SyncParameters syncParameters, SyncResult syncResult, string syncModeMsg)
    {
        // "low", "medium" and "high" map to Basic, Standard and Performance. Any other value,
        // including null, leaves the mode empty.
        var syncMode = string.Empty;
        switch (syncModeMsg)
        {
            case "low":
                syncMode = nameof(SyncPerformanceLevel.Basic);
                break;
            case "medium":
                syncMode = nameof(SyncPerformanceLevel.Standard);
                break;
            case "high":
                syncMode = nameof(SyncPerformanceLevel.Performance);
                break;
        }

        Dictionary<string, string> properties = new Dictionary<string, string>
        {
            {SyncModeMSG, syncMode},
        };

        // Sizes and time are added only for a successful sync. For example, 7 MB uploaded gives 7
        // / 5 = 1.4, which rounds to 1 and is reported as 5, while 16 s gives 16 / 15, which
        // rounds up to 2 and is reported as 30.
        if (syncResult != null && syncResult.Status.Is(CommandStatusCode.Ok))
        {
            // Math.Round rounds midpoints to even by default, so 12.5 MB (2.5 buckets) reports 10
            // while 17.5 MB (3.5 buckets) reports 20.
            var uploadedRange = Math.Round(syncResult.UploadedSizeInMbs * 1.0 / MbRange) * MbRange;
            var downLoadedRange = Math.Round(syncResult.DownloadedSizeInMbs * 1.0 / MbRange) * MbRange;
            var timeRanges = (Math.Ceiling(syncResult.SyncTimeInSeconds * 1.0 / SecondsRange) * SecondsRange);

            properties.Add(AppCenterEventTraker.DownloadSizeMSG, downLoadedRange.ToString());
            properties.Add(AppCenterEventTraker.UploadedSizeMSG, uploadedRange.ToString());
            properties.Add(AppCenterEventTraker.SynctimeRangeInSeconds, timeRanges.ToString());
            // The status text has the form "<status>, SyncResultCode: <code>". Then " -
            // ServiceRebootNeeded" and " - AppRebootNeeded" are appended, in that order, for each
            // flag that is true.
            var statusMsg = $"{syncResult?.Status}, {nameof(SyncResult.SyncResultCode)}: {syncResult?.SyncResultCode}";
            if (syncResult?.NeedsReboot?.ServiceRebootNeeded == true)
            {
                statusMsg += " - ServiceRebootNeeded";
            }
            if (syncResult?.NeedsReboot?.AppRebootNeeded == true)
            {
                statusMsg += " - AppRebootNeeded";
            }
            properties.Add(nameof(SyncResult.Status), statusMsg);
        }
        else
        {
            // Failures record only the status, the result code and the exception's type name, with
            // no sizes or times.
            properties.Add(nameof(SyncResult.Status), $"{syncResult?.Status} - {syncResult?.SyncResultCode}");
            if (syncResult?.Exception != null)
            {
                properties.Add(nameof(Exception), $"{syncResult?.SyncResultCode} { syncResult.Exception.GetType().Name}");
            }
        }

        // Full syncs also record the IsInitialLogon flag next to the sync type.
        if (syncParameters.SyncType.Is(TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType.Full))
        {
            properties.Add(nameof(SyncParameters.SyncType), $"{syncParameters.SyncType} - {nameof(syncResult.IsInitialLogon)}: {syncResult?.IsInitialLogon}");
        }
        else
        {
            properties.Add(nameof(SyncParameters.SyncType), $"{syncParameters.SyncType}");
        }

        return properties;
    }

    /// <inheritdoc />
    public void TrackUIUsage(UiUsage uiUsage, params string[] toAddToPropertyValue)
    {
        // Joins the enum name and each extra string with hyphens. For example, Foo with "a" and
        // "b" gives "Foo-a-b", and with no extras the value is just the enum name.
        var sb = new StringBuilder(uiUsage.ToString());

        foreach (var toAdd in toAddToPropertyValue)
        {
            sb.Append($"-{toAdd}");
        }

        TrackEvent(UiUsage, new Dictionary<string, string> { { Usage, sb.ToString() } });
    }

    /// <inheritdoc />
    public void InitAppInsights(string connectionString)
    {
        // A string that IsNullOrEmpty rejects leaves the current configuration untouched.
        if (connectionString.IsNullOrEmpty())
        {
            return;
        }

        // A new configuration is built only when the connection string differs, so repeated calls
        // with the same value change nothing.
        if (TelemetryClientProvider.TelemetryConfiguration.ConnectionString != connectionString)
        {
            TelemetryClientProvider.TelemetryConfiguration = new Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration()
            {
                ConnectionString = connectionString
            };

            // The new value is saved to secure storage under a fixed key, and a trace records the
            // change.
            Microsoft.Maui.Storage.SecureStorage.SetAsync("CapiClientAppInsightsConnectionString", connectionString);
            TelemetryClientProvider.Client.TrackTrace("App Insights connection string has been updated");
        }
    }

    /// <summary>
    /// Snaps to the nearest multiple of range. For example, Round(12.4, 5) gives 2.48, which rounds
    /// to 2 and returns 10.
    /// </summary>
    private double Round(double value, double range)
    {
        return Math.Round(value * 1.0 / range) * range;
    }

    /// <summary>
    /// Snaps up to the next multiple of range, and exact multiples stay put. For example,
    /// Ceiling(10.1, 5) gives 2.02, which rounds up to 3 and returns 15.
    /// </summary>
    private double Ceiling(double value, double range)
    {
        return Math.Ceiling(value * 1.0 / range) * range;
    }
}

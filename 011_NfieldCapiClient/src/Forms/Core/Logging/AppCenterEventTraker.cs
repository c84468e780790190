/*
 * Sends analytics events and crash reports to App Center for app start, interview start, UI usage
 * and sync runs. Values that describe an interview are stored beforehand with PushEventTrackInfo,
 * and TrackStartInterview later takes them out of the shared dictionary. Memory, size and time
 * figures are converted to megabytes or seconds and then snapped to 5 MB or 15 s buckets before
 * they are sent. Sync runs go out as a plain event, or as a tracked error with the stack trace
 * attached when the result carries an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Geolocation = Xamarin.Essentials.Geolocation;
using Nfield.Capi.Client.Core.Logging;

namespace Nfield.Capi.Client.Forms.Core.Logging
{

    /// <summary>
    /// The Binding attribute declares singleton behaviour for the interface, so the dictionary of
    /// pushed values belongs to that one registered instance.
    /// </summary>
    [Binding(typeof(IAppCenterEventTraker), Behavior = BindingBehavior.Singleton)]
    public class AppCenterEventTraker : IAppCenterEventTraker
    {
        /// <summary>
        /// Event names and property keys as they appear in App Center; changing one splits the
        /// reported data under a new name.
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
        private ISettingsManager _settingsManager;
        private IEnvironmentFuncs _environmentFuncs;
        /// <summary>
        /// Both helpers and the sync sizes multiply by this before dividing by the bucket width; at
        /// 1.0 it leaves values unchanged.
        /// </summary>
        private const double Multiplier = 1.0;
        /// <summary>
        /// Bucket width in megabytes: 12.3 MB rounds to 10 and, through Ceiling, goes up to 15.
        /// </summary>
        private const double MbRange = 5;
        /// <summary>
        /// Bucket width in seconds for sync time, which is always rounded up: 20 s gives 30.
        /// </summary>
        private const double SecondsRange = 15;
        private const double OneMillion = 1_000_000;

        /// <summary>
        /// Resolved from the dependency resolver on first access and cached; if resolution yields
        /// null, it is tried again on the next access.
        /// </summary>
        private ISettingsManager SettingsManager
        {
            get { return _settingsManager ?? (_settingsManager = DependencyResolverProvider.Current.Resolve<ISettingsManager>()); }
        }

        private IEnvironmentFuncs EnvironmentFuncs
        {
            get { return _environmentFuncs ?? (_environmentFuncs = DependencyResolverProvider.Current.Resolve<IEnvironmentFuncs>()); }
        }

        /// <summary>
        /// Holds interview details between PushEventTrackInfo calls and the TrackStartInterview
        /// call that reads and removes them.
        /// </summary>
        private readonly IDictionary<EventInfo, object> _eventTrackInfo = new Dictionary<EventInfo, object>();

        /// <summary>
        /// Inserts or overwrites, so pushing a key twice keeps only the later value.
        /// </summary>
        public void PushEventTrackInfo(EventInfo key, object value)
        {
            if (_eventTrackInfo.ContainsKey(key))
            {
                _eventTrackInfo[key] = value;
                return;
            }

            _eventTrackInfo.Add(key, value);
        }

        /// <summary>
        /// Removes the entry as it reads it, so each pushed value is reported at most once; returns
        /// null when the key is absent.
        /// </summary>
        private object PullEventTrackInfo(EventInfo key)
        {
            if (_eventTrackInfo.ContainsKey(key))
            {
                var element = _eventTrackInfo[key];
                _eventTrackInfo.Remove(key);
                return element;
            }

            return null;
        }

        /// <summary>
        /// Analytics is switched first and Crashes second, each awaited in turn.
        /// </summary>
        public async Task SetAllEnabledAsync(bool enabled)
        {
            await Analytics.SetEnabledAsync(enabled);
            await Crashes.SetEnabledAsync(enabled);
        }

        public void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(name, properties);
        }

        public void TrackCrash(Exception exception, IDictionary<string, string> properties, params ErrorAttachmentLog[] attachments)
        {
            Crashes.TrackError(exception, properties, attachments);
        }

        /// <summary>
        /// Joins the enum name and each extra text with "-": an enum name N with extra texts a and
        /// b becomes "N-a-b".
        /// </summary>
        public void TrackUIUsage(UiUsage uiUsage, params string[] toAddToPropertyValue)
        {
            var uiUsageValue = new StringBuilder(uiUsage.ToString());
            foreach (var text in toAddToPropertyValue)
                uiUsageValue.Append("-" + text);

            TrackEvent(UiUsage, new Dictionary<string, string> { { Usage, uiUsageValue.ToString() } });
        }

        /// <summary>
        /// Sends two events, one with device state and memory figures and one with selected
        /// settings.
        /// </summary>
        public void TrackStartApp()
        {
            (var availableMem, var totalMem) = EnvironmentFuncs.GetMemoryInfo();
            // Passing false reads the managed heap size without forcing a garbage collection.
            var runtimeMemInUse = System.GC.GetTotalMemory(false);

            // Bytes are divided by one million to get megabytes. GC memory is rounded up to the
            // next 5 MB, while the two device figures go to the nearest 5 MB: 1,234,567,890 bytes
            // is 1234.57 MB, 246.9 buckets, rounded to 247, reported as 1235.
            var runtimeMemInUseInMb = Ceiling(runtimeMemInUse / OneMillion, MbRange);
            var availableMemInMb = Round(availableMem / OneMillion, MbRange);
            var totalMemInMb = Round(totalMem / OneMillion, MbRange);

            TrackEvent(StartAppPerformance, new Dictionary<string, string>
            {
                {InternetConnection, (Connectivity.NetworkAccess == NetworkAccess.Internet).ToOnOff()},
                {Location, GetLocationEnabled().ToOnOff()},
                {GCMemoryAllocated, runtimeMemInUseInMb.ToString()},
                {AndroidMemoryAllocated, availableMemInMb.ToString()},
                {TotalMemory, totalMemInMb.ToString()}
            });
            TrackEvent(StartAppSettings, new Dictionary<string, string>
            {
                {SyncDb, SettingsManager.GetBool(SettingKey.SyncDbOnStart).ToOnOff()},
                {HasDeviceId, string.IsNullOrEmpty(SettingsManager.GetSetting(SettingKey.EquipmentId)).ToYesNo()},
                {DisplayPrevAddress, string.IsNullOrEmpty(SettingsManager.GetSetting(SettingKey.DisplayPreviousAddress)).ToYesNo()},
                {LogLevel, SettingsManager.GetSetting(SettingKey.LogLevel)}
            });
        }

        /// <summary>
        /// Checks the location permission by blocking on it, and if granted also waits for the last
        /// known location. The result is false when the permission is not granted or one of the
        /// three listed exceptions is caught; any other exception leaves it true.
        /// </summary>
        bool GetLocationEnabled()
        {
            var locationEnabled = true;

            try
            {
                var status = AsyncHelper.RunSync(() => CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location));

                if (status == PermissionStatus.Granted)
                {
                    Geolocation.GetLastKnownLocationAsync().Wait();
                }
                else
                {
                    locationEnabled = false;
                }
            }
            catch (FeatureNotSupportedException)
            {
                locationEnabled = false;
            }
            catch (FeatureNotEnabledException)
            {
                locationEnabled = false;
            }
            catch (PermissionException)
            {
                locationEnabled = false;
            }
            catch 
            {
            }

            return locationEnabled;
        }

        /// <summary>
        /// Reports only when a start time was pushed. Without one, nothing is sent and the other
        /// pushed values stay in the dictionary for a later call.
        /// </summary>
        public void TrackStartInterview()
        {
            // TimeStarted is removed even when its value is not a DateTime; in that case the cast
            // yields null and no event is sent.
            var startTime = PullEventTrackInfo(EventInfo.TimeStarted) as DateTime?;
            if (startTime != null)
            {
                var surveyId = PullEventTrackInfo(EventInfo.SurveyId) ?? string.Empty;
                var isResuming = PullEventTrackInfo(EventInfo.IsResuming) as bool?;
                var isTest = PullEventTrackInfo(EventInfo.IsTest) as bool?;
                var hasWorkPackage = PullEventTrackInfo(EventInfo.HasWorkPackage) as bool?;
                var hasAddress = PullEventTrackInfo(EventInfo.HasAddress) as bool?;
                var hasQuota = PullEventTrackInfo(EventInfo.HasQuota) as bool?;
                // A missing start figure counts as 0, so the reported allocation is then the whole
                // current managed heap.
                var memoryAtStart = (PullEventTrackInfo(EventInfo.StartInterviewMemory) as long?) ?? 0;

                var memoryAtEnd = System.GC.GetTotalMemory(false);
                var memoryAllocatedInMb = Round((memoryAtEnd - memoryAtStart) / OneMillion, MbRange);
                // Elapsed time is truncated to whole seconds by the int cast.
                var interviewTimeInS = (int)((DateTime.UtcNow - startTime.Value)).TotalSeconds;

                TrackEvent(StartInterview, new Dictionary<string, string>
                {
                    {InternetConnection, (Connectivity.NetworkAccess == NetworkAccess.Internet).ToOnOff()},
                    {Location, GetLocationEnabled().ToOnOff()},
                    {TimeInDotFiveRanges, interviewTimeInS.ToString()},
                    {MemoryAllocated, memoryAllocatedInMb.ToString()},
                    {IsResuming, isResuming.ToYesNo()},
                    {IsTest, isTest.ToYesNo()},
                    {HasWorkPackage, hasWorkPackage.ToYesNo()},
                    {HasQuota, hasQuota.ToYesNo()},
                    {HasAddress, hasAddress.ToYesNo()},
                    {SurveyId, surveyId.ToString()}
                });
            }
        }

        /// <summary>
        /// syncResult is dereferenced here, so it must not be null on this path, even though
        /// GetSyncProps accepts null.
        /// </summary>
        public void TrackSyncEvent(SyncParameters syncParameters, SyncResult syncResult)
        {
            var props = GetSyncProps(syncParameters, syncResult, SettingsManager.GetSetting(SettingKey.SyncMode));

            if (syncResult.Exception != null)
            {
                // When the result carries an exception it is reported as an error, with the same
                // properties and the stack trace as a text attachment, instead of the Syncing
                // event.
                TrackCrash(syncResult.Exception, props, ErrorAttachmentLog.AttachmentWithText(syncResult.Exception.StackTrace, StackTraceMSG));
            }
            else
            {
                TrackEvent(SyncingMSG, props);
            }
        }

        /// <summary>
        /// Builds the property set for a sync event. syncParameters must not be null, because its
        /// SyncType is read unconditionally.
        /// </summary>
        public Dictionary<string, string> GetSyncProps(SyncParameters syncParameters, SyncResult syncResult, string syncModeMsg)
        {
            var syncModeString = string.Empty;
            // Only "low", "medium" and "high" are mapped; any other value, including null, leaves
            // the sync mode empty.
            switch (syncModeMsg)
            {
                case "low":
                    syncModeString = "Basic";
                    break;

                case "medium":
                    syncModeString = "Standard";
                    break;

                case "high":
                    syncModeString = "Performance";
                    break;
            }

            var syncModeProperties = new Dictionary<string, string>
            {
                {SyncModeMSG, syncModeString}
            };

            var uploadedSizeInMbs = 0.0;
            var downloadSizeInMbs = 0.0;
            var synctimeRangeInSeconds = 0.0;

            // Sizes and duration are added only for a successful result; otherwise only status,
            // optional exception type and sync type are included.
            if (syncResult != null && syncResult.Status.Is(SyncResultCode.Success))
            {
                // Math.Round here rounds halves to even: 12.5 MB is 2.5 buckets, which rounds to 2
                // and is reported as 10, while 17.5 MB gives 3.5, then 4, then 20.
                uploadedSizeInMbs = Math.Round(syncResult.UploadedSizeInMbs * Multiplier / MbRange) * MbRange;
                downloadSizeInMbs = Math.Round(syncResult.DownloadedSizeInMbs * Multiplier / MbRange) * MbRange;
                // Sync time is always rounded up: 16 s is 1.07 buckets, which becomes 2 and is
                // reported as 30.
                synctimeRangeInSeconds = Math.Ceiling(syncResult.SyncTimeInSeconds * Multiplier / SecondsRange) * SecondsRange;

                syncModeProperties.Add(DownloadSizeMSG, downloadSizeInMbs.ToString());
                syncModeProperties.Add(UploadedSizeMSG, uploadedSizeInMbs.ToString());
                syncModeProperties.Add(SynctimeRangeInSeconds, synctimeRangeInSeconds.ToString());
                var statusString = syncResult?.Status.ToString() + " SyncResultCode: " + syncResult?.SyncResultCode;

                // Each reboot flag that is true appends its own suffix, so both can appear in the
                // status.
                if (syncResult?.NeedsReboot?.ServiceRebootNeeded == true)
                {
                    statusString += " - ServiceRebootNeeded";
                }
                
                if (syncResult?.NeedsReboot?.AppRebootNeeded == true)
                {
                    statusString += " - AppRebootNeeded";
                }
                syncModeProperties.Add("Status", statusString);
            }
            else
            {
                // With a null syncResult the status becomes just " - ".
                syncModeProperties.Add("Status", syncResult?.Status + " - " + syncResult?.SyncResultCode);
                if (syncResult?.Exception != null)
                {
                    // Only the exception type name is added here, not its message.
                    syncModeProperties.Add("Exception", syncResult?.SyncResultCode + " " + syncResult.Exception.GetType().Name);
                }
            }

            if (syncParameters.SyncType.Is(SyncType.Upload))
            {
                // nameof gives the literal "IsInitialLogon", so an upload reads like "Upload -
                // IsInitialLogon: True".
                syncModeProperties.Add("SyncType", $"{syncParameters.SyncType} - {nameof(syncResult.IsInitialLogon)}: {syncResult?.IsInitialLogon}");
            }
            else
            {
                syncModeProperties.Add("SyncType", $"{syncParameters.SyncType}");
            }

            return syncModeProperties;
        }

        /// <summary>
        /// Rounds to the nearest multiple of range, with halves going to even; 12.3 with range 5
        /// gives 10.
        /// </summary>
        private double Round(double value, double range)
        {
            return Math.Round(value * Multiplier / range) * range;
        }

        /// <summary>
        /// Rounds up to the next multiple of range; 12.3 with range 5 gives 15.
        /// </summary>
        private double Ceiling(double value, double range)
        {
            return Math.Ceiling(value * Multiplier / range) * range;
        }
    }
}

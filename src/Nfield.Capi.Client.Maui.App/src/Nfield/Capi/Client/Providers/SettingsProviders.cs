using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.UI;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Providers;

/// <summary>
/// The settings the core's commands read, kept by the app's settings manager; the version is the
/// one the sync history records.
/// </summary>
[Binding(typeof(IApplicationSettings), Behavior = BindingBehavior.Singleton)]
public class ApplicationSettings : IApplicationSettings
{
    private readonly ISettingsManager _settingsManager;
    private readonly IDeviceInformation _deviceInformation;
    private readonly IAndroidDeviceSettings _androidDeviceSettings;
    private bool? _speedUp;

    public ApplicationSettings(ISettingsManager settingsManager, IDeviceInformation deviceInformation, IAndroidDeviceSettings androidDeviceSettings)
    {
        Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
        Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));
        Ensure.ArgumentNotNull(androidDeviceSettings, nameof(androidDeviceSettings));
        _settingsManager = settingsManager;
        _deviceInformation = deviceInformation;
        _androidDeviceSettings = androidDeviceSettings;
    }

    public Uri SynchronizationUri => _settingsManager.GetApiUri();

    /// <summary>
    /// The settings manager does not store this; it lasts only as long as this singleton.
    /// </summary>
    public string DefaultUserAgent { get; set; }

    public string DeviceId => _settingsManager.GetSetting(SettingKey.EditDeviceId);

    public int VersionNumber => _deviceInformation.AppVersionCode;

    public string VersionName => _deviceInformation.AppVersionName;

    /// <summary>
    /// True only on the first launch of a build when an earlier build has already run on this
    /// device, that is, after an upgrade.
    /// </summary>
    public bool IsAppUpgraded() => VersionTracking.IsFirstLaunchForCurrentBuild && !VersionTracking.IsFirstLaunchEver;

    public string CurrentApplicationLocale => _androidDeviceSettings.CurrentAndroidDeviceLocale;

    public bool ShouldCopyAddress
    {
        get => _settingsManager.GetBool(SettingKey.CopyAddress);
        set => _settingsManager.SetBool(SettingKey.CopyAddress, value);
    }

    public bool ShouldUploadDatabaseOnSync
    {
        get => _settingsManager.GetBool(SettingKey.SyncDb);
        set => _settingsManager.SetBool(SettingKey.SyncDb, value);
    }

    /// <summary>
    /// Held in memory, as the app keeps no setting for it; on until changed.
    /// </summary>
    public bool SpeedupDevice
    {
        get => _speedUp ?? true;
        set
        {
            // The field is set before the event is raised, so handlers that read SpeedupDevice see
            // the new value. The event fires even when the value is unchanged.
            _speedUp = value;
            DeviceSpeedupChanged?.Invoke(this, new DeviceSpeedupEventArgs(value));
        }
    }

    public event EventHandler<DeviceSpeedupEventArgs> DeviceSpeedupChanged;

    public bool InterviewAutomatedStoringEnabled
    {
        get => _settingsManager.GetBool(SettingKey.EnableInterviewAutomatedStoring);
        set
        {
            // The value is stored before the event is raised, so handlers that read the property
            // get the new value. The event fires even when the value is unchanged.
            _settingsManager.SetBool(SettingKey.EnableInterviewAutomatedStoring, value);
            InterviewAutomatedStoringSettingChanged?.Invoke(this, new InterviewAutomatedStoringSettingEventArgs(value));
        }
    }

    public event EventHandler<InterviewAutomatedStoringSettingEventArgs> InterviewAutomatedStoringSettingChanged;

    public string EnhancedSyncing
    {
        get => _settingsManager.GetSetting(SettingKey.SyncMode);
        set => _settingsManager.SetSetting(SettingKey.SyncMode, value);
    }
}

/// <summary>
/// The app's settings page, opened as the menu opens it.
/// </summary>
[Binding(typeof(IApplicationSettingsUI), Behavior = BindingBehavior.Singleton)]
public class ApplicationSettingsUI : IApplicationSettingsUI
{
    public event EventHandler<SynchronizationUrlChangedEventArgs> SynchronizationUrlChanged;

    public void Show()
    {
        // Show returns at once, before the page has been pushed.
        MainThread.BeginInvokeOnMainThread(async () =>
            await DependencyResolverProvider.Current.Resolve<IMainNavigationPage>().PushAsync(NavigationItemId.Settings, false).ConfigureAwait(true));
    }
}

/// <summary>
/// The core's dialogs as the app's alerts and choice lists; the current page's parameters are the
/// ones the page set through SetCurrentPageParameters.
/// </summary>
[Binding(typeof(IUIProvider), Behavior = BindingBehavior.Singleton)]
public class UIProvider : IUIProvider
{
    private readonly IContextProvider _contextProvider;
    private readonly ILocationManager _locationManager;

    public UIProvider(IContextProvider contextProvider, ILocationManager locationManager)
    {
        Ensure.ArgumentNotNull(contextProvider, nameof(contextProvider));
        Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
        _contextProvider = contextProvider;
        _locationManager = locationManager;
    }

    public JObject CurrentPageParameters
    {
        get => _contextProvider.CurrentPageParameters;
        set => _contextProvider.CurrentPageParameters = value;
    }

    public void ShowDialog(string title, string message, string positiveButtonText, string neutralButtonText, string negativeButtonText, Action positiveAction, Action neutralAction, Action negativeAction)
    {
        // An action sheet has no message line. With an empty title, the message becomes the
        // sheet's heading; otherwise the message is not shown.
        ShowChoices(string.IsNullOrEmpty(title) ? message : title, positiveButtonText, neutralButtonText, negativeButtonText, positiveAction, neutralAction, negativeAction);
    }

    public void ShowVerticalDialog(string title, string message, string positiveButtonText, string neutralButtonText, string negativeButtonText, Action positiveAction, Action neutralAction, Action negativeAction)
    {
        // Only the title and the three buttons are shown; the message is not used, even when the
        // title is empty.
        ShowChoices(title, positiveButtonText, neutralButtonText, negativeButtonText, positiveAction, neutralAction, negativeAction);
    }

    public void ShowWarningDialog(string title, string message, string okButtonText, string cancelButtonText, Action okAction, Action cancelAction)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // ConfigureAwait(true) keeps the continuation on the main thread, so the chosen action
            // runs there.
            var ok = await MainPage.DisplayAlert(title, message, okButtonText, cancelButtonText).ConfigureAwait(true);
            (ok ? okAction : cancelAction).Invoke();
        });
    }

    public void ShowInfoDialog(string title, string message, string okButtonText, Action okAction)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await MainPage.DisplayAlert(title, message, okButtonText).ConfigureAwait(true);
            // This runs only after the alert is dismissed. okAction must not be null.
            okAction.Invoke();
        });
    }

    public void ShowGpsSettingsScreen() => _locationManager.DisplaySettings();

    /// <summary>
    /// The page is resolved on each use, so whichever navigation page is registered at that moment
    /// is used.
    /// </summary>
    private static IMainNavigationPage MainPage => DependencyResolverProvider.Current.Resolve<IMainNavigationPage>();

    private static void ShowChoices(string title, string positiveButtonText, string neutralButtonText, string negativeButtonText, Action positiveAction, Action neutralAction, Action negativeAction)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // With null cancel and destruction texts, the sheet offers only the three buttons. The
            // result is matched by text, so with two equal button texts the first matching action
            // runs. A result that matches no button runs nothing.
            var chosen = await MainPage.DisplayActionSheet(title, null, null, positiveButtonText, neutralButtonText, negativeButtonText).ConfigureAwait(true);
            if (chosen == positiveButtonText)
            {
                positiveAction.Invoke();
            }
            else if (chosen == neutralButtonText)
            {
                neutralAction.Invoke();
            }
            else if (chosen == negativeButtonText)
            {
                negativeAction.Invoke();
            }
        });
    }
}

/*
 * Central typed access to app settings, keyed by SettingKey. Most values live in preferences under
 * the enum member's name. The password is kept in secure storage and read or written synchronously
 * by blocking on the async wrapper. WdTesting is held only in memory. Each getter and setter
 * chooses its storage type and default through a switch over the key, so keys that are not listed
 * return null or false and are ignored on writes. The constructor runs settings migration before
 * any value is read. Helpers convert the API URL into a root URI and convert blocked lists to and
 * from JSON strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Core.Settings;
using Nfield.Capi.Client.Core.Settings;
using Newtonsoft.Json;
using Serilog;

namespace Nfield.Capi.Client.Maui.Managers;

[Binding(typeof(ISettingsManager), Behavior = BindingBehavior.Singleton)]
public class SettingsManager : ISettingsManager
{
    private readonly ILogger _logger;
    private readonly ISecuredStorageWrapper _securedStorageWrapper;
    private readonly IPreferencesWrapper _preferences;
    /// <summary>
    /// Never persisted: it starts as false for every new instance and lasts only as long as this
    /// object.
    /// </summary>
    private bool _isWdTesting;

    /// <summary>
    /// Migration runs here, before any getter is used, so reads already see the migrated key names.
    /// The initializer receives the unscoped logger.
    /// </summary>
    public SettingsManager(ILogger logger, ISecuredStorageWrapper securedStorageWrapper, IPreferencesWrapper preferences, int lastVersionCode, int currentVersionCode)
    {
        TordeRia.Ensure.ArgumentNotNull(logger, nameof(logger));
        TordeRia.Ensure.ArgumentNotNull(securedStorageWrapper, nameof(securedStorageWrapper));
        TordeRia.Ensure.ArgumentNotNull(preferences, nameof(preferences));

        _logger = logger.ForContext(GetType());
        _securedStorageWrapper = securedStorageWrapper;
        _preferences = preferences;
        SettingsInitializer.Initialize(logger, lastVersionCode, currentVersionCode);
    }

    /// <summary>
    /// Returns every value as a string. Bool-backed keys come back as "True" or "False", and each
    /// key has its own default when nothing is stored.
    /// </summary>
    public string GetSetting(SettingKey key)
    {
        _logger.Debug($"Getting setting key:{key}");

        switch (key)
        {
            case SettingKey.ApiUrl:
            case SettingKey.ApiEditUrl:
            case SettingKey.EditDeviceId:
            case SettingKey.LoggingLevel:
            case SettingKey.Version:
            case SettingKey.LastDomainName:
            case SettingKey.LastUserName:
            case SettingKey.PasswordStoreTime:
            case SettingKey.BlockedSurveys:
            case SettingKey.BlockedSamplingpoints:
            case SettingKey.SampleScope:
            case SettingKey.ShowNavigationBar:
            case SettingKey.WdAppKey:
            case SettingKey.AppUserName:
            case SettingKey.DeviceSignInDomain:
            case SettingKey.CopyAddressValue:
                return _preferences.Get(key.ToString(), string.Empty);

            case SettingKey.AppRepository:
                return _preferences.Get(key.ToString(), SettingValue.GlobalAppRepository);

            case SettingKey.Password:
                // Blocks the calling thread until secure storage answers, and returns null if the
                // read failed.
                return AsyncHelper.RunSync(async () => await GetPasswordAsync());

            case SettingKey.CopyAddress:
            case SettingKey.SyncDb:
            case SettingKey.Offline:
                // The stored bool is turned into text with bool.ToString, for example "False" when
                // nothing has been stored.
                return _preferences.Get(key.ToString(), false).ToString();

            case SettingKey.FormulaEditorEnabled:
            case SettingKey.ShowScreenMessages:
                return _preferences.Get(key.ToString(), true).ToString();

            case SettingKey.SyncMode:
                return _preferences.Get(key.ToString(), "medium");

            case SettingKey.LoggingValue:
                return _preferences.Get(key.ToString(), "information");

            // Keys not listed here, for example the bool-only keys that GetBool reads straight
            // from preferences, give null.
            default:
                return null;
        }
    }

    public bool GetBool(SettingKey key)
    {
        _logger.Debug($"Getting setting key:{key}");

        switch (key)
        {
            case SettingKey.CopyAddress:
            case SettingKey.SyncDb:
            case SettingKey.Offline:
            case SettingKey.FormulaEditorEnabled:
            case SettingKey.ShowScreenMessages:
                // Round-trips through GetSetting: the bool is stored, returned as "True" or
                // "False", and parsed back.
                return bool.Parse(GetSetting(key));

            case SettingKey.IsSecurityAdministrator:
            case SettingKey.FormulaJumpSettingsAllowed:
            case SettingKey.DevelopmentTools:
            case SettingKey.IsDeviceSignIn:
            case SettingKey.ScrollToPrevious:
            case SettingKey.InterviewingKeyboardBehavior:
            case SettingKey.UseOldQuotaPage:
            case SettingKey.PrivacyPolicyAccepted:
            case SettingKey.ShowAllAddresses:
                return _preferences.Get(key.ToString(), false);

            case SettingKey.ShowNavigationBar:
            case SettingKey.EnableInterviewAutomatedStoring:
                return _preferences.Get(key.ToString(), true);

            case SettingKey.WdTesting:
                // Reads the in-memory flag rather than preferences.
                return _isWdTesting;

            default:
                return false;
        }
    }

    /// <summary>
    /// Keys that match no case are silently ignored. The password is masked in the log and routed
    /// to secure storage.
    /// </summary>
    public void SetSetting(SettingKey key, string newValue)
    {
        var loggedValue = key == SettingKey.Password ? "***" : newValue;
        _logger.Debug($"Set setting key:{key} newValue:{loggedValue}");

        switch (key)
        {
            case SettingKey.ApiUrl:
            case SettingKey.ApiEditUrl:
            case SettingKey.EditDeviceId:
            case SettingKey.LoggingLevel:
            case SettingKey.SyncMode:
            case SettingKey.LoggingValue:
            case SettingKey.Version:
            case SettingKey.LastDomainName:
            case SettingKey.LastUserName:
            case SettingKey.PasswordStoreTime:
            case SettingKey.BlockedSurveys:
            case SettingKey.BlockedSamplingpoints:
            case SettingKey.SampleScope:
            case SettingKey.WdAppKey:
            case SettingKey.AppUserName:
            case SettingKey.DeviceSignInDomain:
            case SettingKey.AppRepository:
            case SettingKey.CopyAddressValue:
                _preferences.Set(key.ToString(), newValue);
                break;

            case SettingKey.Password:
                AsyncHelper.RunSync(async () => await SetPasswordAsync(newValue));
                break;

            // bool
            case SettingKey.CopyAddress:
            case SettingKey.SyncDb:
            case SettingKey.FormulaEditorEnabled:
            case SettingKey.Offline:
            case SettingKey.ShowScreenMessages:
                // bool.Parse accepts only "true" or "false" (case-insensitive, surrounding
                // whitespace ignored); any other text throws FormatException before anything is
                // stored.
                _preferences.Set(key.ToString(), bool.Parse(newValue));
                break;
        }
    }

    /// <summary>
    /// Any key not listed is ignored without an error.
    /// </summary>
    public void SetBool(SettingKey key, bool newValue)
    {
        _logger.Debug($"Set setting key:{key} newValue:{newValue}");

        switch (key)
        {
            case SettingKey.CopyAddress:
            case SettingKey.SyncDb:
            case SettingKey.FormulaEditorEnabled:
            case SettingKey.Offline:
            case SettingKey.ShowScreenMessages:
            case SettingKey.ShowNavigationBar:
            case SettingKey.IsSecurityAdministrator:
            case SettingKey.FormulaJumpSettingsAllowed:
            case SettingKey.DevelopmentTools:
            case SettingKey.IsDeviceSignIn:
            case SettingKey.ScrollToPrevious:
            case SettingKey.InterviewingKeyboardBehavior:
            case SettingKey.UseOldQuotaPage:
            case SettingKey.PrivacyPolicyAccepted:
            case SettingKey.ShowAllAddresses:
                _preferences.Set(key.ToString(), newValue);
                break;

            case SettingKey.WdTesting:
                _isWdTesting = newValue;
                break;
        }
    }

    /// <summary>
    /// Returns null when the stored URL, which is empty by default, cannot be made into an http or
    /// https root.
    /// </summary>
    public Uri GetApiUri()
    {
        var urlValue = GetSetting(SettingKey.ApiUrl);

        var result = ParseUri(urlValue);

        _logger.Debug($"Current Api Uri:{result}");
        return result;
    }

    internal Uri ParseUri(string urlValue)
    {
        _logger.Debug("ParseUri urlValue:" + urlValue);

        if (Uri.TryCreate(urlValue, UriKind.Absolute, out var uri))
        {
            // Resolving "/" against the parsed URI keeps only the scheme, host and port, dropping
            // the path and query.
            if ((uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp) &&
                Uri.TryCreate(uri, "/", out uri))
            {
                return uri;
            }
        }
        else if (!urlValue.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                 !urlValue.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
                 Uri.TryCreate("https://" + urlValue, UriKind.Absolute, out uri) &&
                 Uri.TryCreate(uri, "/", out uri))
        {
            return uri;
        }

        return null;
    }

    /// <summary>
    /// Any storage exception is logged and turned into null, so callers cannot tell a failure apart
    /// from a missing value.
    /// </summary>
    private async Task<string> GetPasswordAsync()
    {
        try
        {
            return await _securedStorageWrapper.GetAsync(SettingKey.Password.ToString()).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Exception occured while getting password from SecureStorage");
            return null;
        }
    }

    /// <summary>
    /// PasswordStoreTime is updated only after the secure write succeeds. A failure is logged and
    /// swallowed, so SetSetting(Password) never throws from storage.
    /// </summary>
    private async Task SetPasswordAsync(string password)
    {
        try
        {
            await _securedStorageWrapper.SetAsync(SettingKey.Password.ToString(), password)
                .ConfigureAwait(false);

            // Records the store time as UTC text in invariant format, passing through SetSetting's
            // string branch.
            SetSetting(SettingKey.PasswordStoreTime, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Exception occured while setting password into SecureStorage");
        }
    }

    public IList<KeyValuePair<string, string>> GetBlockedSurveys()
    {
        var resultBlockedSurveysList = CreateBlockedList(GetSetting(SettingKey.BlockedSurveys));
        _logger.Debug($"Get Current Blocked survey List:{resultBlockedSurveysList}");
        return resultBlockedSurveysList;
    }

    /// <summary>
    /// Null or empty text yields a new empty list. Otherwise the text must be a JSON array of
    /// Key/Value objects, as written by CreateBlockedSurveysString.
    /// </summary>
    internal static IList<KeyValuePair<string, string>> CreateBlockedList(string stringBlocked)
    {
        return !string.IsNullOrEmpty(stringBlocked)
            ? JsonConvert.DeserializeObject<IList<KeyValuePair<string, string>>>(stringBlocked)
            : new List<KeyValuePair<string, string>>();
    }

    public void SetBlockedSurveys(IList<KeyValuePair<string, string>> newBlockedSurveysList)
    {
        var surveysString = CreateBlockedSurveysString(newBlockedSurveysList);

        _logger.Debug("Set Current Blocked survey List:" + surveysString);
        SetSetting(SettingKey.BlockedSurveys, surveysString);
    }

    public IList<KeyValuePair<string, string>> GetBlockedSamplingPoints()
    {
        var resultBlockedSamplingPointsList = CreateBlockedList(GetSetting(SettingKey.BlockedSamplingpoints));
        _logger.Debug($"Get Current Blocked SamplingPoints List:{resultBlockedSamplingPointsList}");
        return resultBlockedSamplingPointsList;
    }

    public void SetBlockedSamplingPoints(IList<KeyValuePair<string, string>> newBlockedSamplingPointsList)
    {
        var samplingPointsString = CreateBlockedSurveysString(newBlockedSamplingPointsList);

        _logger.Debug("Set Current Blocked SamplingPoints List:" + samplingPointsString);
        SetSetting(SettingKey.BlockedSamplingpoints, samplingPointsString);
    }

    /// <summary>
    /// Shared by blocked surveys and blocked sampling points. A null list is stored as "[]", so a
    /// later read returns an empty list.
    /// </summary>
    internal static string CreateBlockedSurveysString(IList<KeyValuePair<string, string>> newBlockedSurveysList)
    {
        if (newBlockedSurveysList == null)
        {
            newBlockedSurveysList = new List<KeyValuePair<string, string>>();
        }

        return JsonConvert.SerializeObject(newBlockedSurveysList);
    }
}

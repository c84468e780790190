/*
 * Gives typed access to app settings keyed by SettingKey. Most values live in preferences through
 * IPreferencesWrapper, and the password lives in secure storage through ISecuredStorageWrapper.
 * One flag exists only in memory. The constructor runs SettingsInitializer first, so migrated keys
 * are in place before any read. The string and bool accessors decide, key by key, where a value is
 * stored and which default applies. Helpers on top of them normalize the API address and store the
 * blocked survey and sampling point lists as JSON strings.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia.DependencyInjection;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Nfield.Capi.Client.Forms.Core.Settings;
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Forms.Managers
{
    [Binding(typeof(ISettingsManager), Behavior = BindingBehavior.Singleton)]
    public class SettingsManager : ISettingsManager
    {
        private readonly ILogger _logger;
        private readonly ISecuredStorageWrapper _securedStorageWrapper;
        private readonly IPreferencesWrapper _preferences;
        /// <summary>
        /// Backs IncAssignmentPasswordCheckRequired. It is never persisted, so each new instance
        /// starts with false.
        /// </summary>
        private bool _isWdTesting;

        public SettingsManager(ILogger logger,
            ISecuredStorageWrapper securedStorageWrapper,
            IPreferencesWrapper preferences,
            int lastVersionCode,
            int currentVersionCode)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(securedStorageWrapper, nameof(securedStorageWrapper));
            Ensure.ArgumentNotNull(preferences, nameof(preferences));

            _logger = logger.ForContext(GetType());
            _securedStorageWrapper = securedStorageWrapper;
            _preferences = preferences;

            // The migration runs with the unscoped logger, before any getter can read old keys.
            SettingsInitializer.Initialize(logger, lastVersionCode, currentVersionCode);
        }

        /// <summary>
        /// Returns every setting as a string. String keys default to empty. Bool keys come back as
        /// "True" or "False" through bool.ToString. A few keys get fixed defaults, and unlisted
        /// keys return null.
        /// </summary>
        public string GetSetting(SettingKey key)
        {
            _logger.Debug($"Getting setting key:{key}");
            switch (key)
            {
                case SettingKey.ApiUri:
                case SettingKey.ApiEditUri:
                case SettingKey.EditDeviceId:
                case SettingKey.LogFilePath:
                case SettingKey.SettingsAppVersion:
                case SettingKey.LastDomainSet:
                case SettingKey.LastUserName:
                case SettingKey.PasswordLastSet:
                case SettingKey.BatteryOptimizeMessageShowLastDate:
                case SettingKey.BlockedSurveys:
                case SettingKey.BlockedSamplingPoints:
                case SettingKey.IncAssignmentPasswordLast7M:
                    return _preferences.Get(key.ToString(), string.Empty);

                case SettingKey.Password:
                    // Blocks the caller until secure storage answers; null comes back when nothing
                    // is stored or the read fails.
                    return AsyncHelper.RunSync(GetPasswordAsync);

                case SettingKey.CopyAddress:
                case SettingKey.SyncDb:
                case SettingKey.IdleTimeAllowDisable:
                    {
                        var setting = _preferences.Get(key.ToString(), false);
                        return setting.ToString();
                    }

                // These default to true when never written, unlike the bool keys above, which
                // default to false.
                case SettingKey.SettingsDomNameVersion:
                case SettingKey.EnableInterviewAutomatedStoring:
                case SettingKey.SettingsUsernameVersion:
                    {
                        var setting = _preferences.Get(key.ToString(), true);
                        return setting.ToString();
                    }
                case SettingKey.SyncMode:
                    return _preferences.Get(key.ToString(), "medium");
                case SettingKey.WebServerImpl:
                    return _preferences.Get(key.ToString(), "WebServerEmbedIO");
                case SettingKey.LoggingLevel:
                    return _preferences.Get(key.ToString(), "information");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Keys that GetSetting also handles round-trip through its "True" or "False" text and
        /// bool.Parse. The other keys read preferences directly, and any unlisted key yields false.
        /// </summary>
        public bool GetBool(SettingKey key)
        {
            _logger.Debug($"Getting setting key:{key}");
            switch (key)
            {
                case SettingKey.CopyAddress:
                case SettingKey.SyncDb:
                case SettingKey.IdleTimeAllowDisable:
                case SettingKey.SettingsDomNameVersion:
                case SettingKey.EnableInterviewAutomatedStoring:
                case SettingKey.SettingsUsernameVersion:
                    return bool.Parse(GetSetting(key));

                case SettingKey.WebServerApiEnabled:
                case SettingKey.ShowBackupRestoreOption:
                    return _preferences.Get(key.ToString(), false);

                case SettingKey.IncAssignmentPasswordLast7M:
                    // Defaults to true when the key was never written.
                    return _preferences.Get(key.ToString(), true);

                case SettingKey.IncAssignmentPasswordCheckRequired:
                    // Read from memory, not from preferences; only SetBool changes it.
                    return _isWdTesting;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Unlisted keys are ignored. Bool keys need text that bool.Parse accepts, so "true" or
        /// "False" work but "1" throws FormatException before anything is stored.
        /// </summary>
        public void SetSetting(SettingKey key, string newValue)
        {
            // Masks the password in the log line.
            _logger.Debug($"Set setting key:{key} newValue:{(key == SettingKey.Password ? "***" : newValue)}");
            switch (key)
            {
                case SettingKey.ApiUri:
                case SettingKey.ApiEditUri:
                case SettingKey.EditDeviceId:
                case SettingKey.LogFilePath:
                case SettingKey.SyncMode:
                case SettingKey.LoggingLevel:
                case SettingKey.SettingsAppVersion:
                case SettingKey.LastDomainSet:
                case SettingKey.LastUserName:
                case SettingKey.PasswordLastSet:
                case SettingKey.BatteryOptimizeMessageShowLastDate:
                case SettingKey.BlockedSurveys:
                case SettingKey.BlockedSamplingPoints:
                case SettingKey.WebServerImpl:
                    _preferences.Set(key.ToString(), newValue);
                    break;

                case SettingKey.Password:
                    // SetPasswordAsync also stamps PasswordLastSet; a storage failure is logged
                    // there and not rethrown.
                    AsyncHelper.RunSync(() => SetPasswordAsync(newValue));
                    break;

                case SettingKey.CopyAddress:
                case SettingKey.SyncDb:
                case SettingKey.SettingsDomNameVersion:
                case SettingKey.EnableInterviewAutomatedStoring:
                case SettingKey.IdleTimeAllowDisable:
                case SettingKey.SettingsUsernameVersion:
                    _preferences.Set(key.ToString(), bool.Parse(newValue));
                    break;
            }
        }

        /// <summary>
        /// Writes only the listed keys to preferences. IncAssignmentPasswordCheckRequired changes
        /// only the in-memory field, and other keys are ignored.
        /// </summary>
        public void SetBool(SettingKey key, bool newValue)
        {
            _logger.Debug($"Set setting key:{key} newValue:{newValue}");
            switch (key)
            {
                case SettingKey.CopyAddress:
                case SettingKey.SyncDb:
                case SettingKey.SettingsDomNameVersion:
                case SettingKey.EnableInterviewAutomatedStoring:
                case SettingKey.IdleTimeAllowDisable:
                case SettingKey.SettingsUsernameVersion:
                case SettingKey.IncAssignmentPasswordLast7M:
                case SettingKey.WebServerApiEnabled:
                case SettingKey.ShowBackupRestoreOption:
                    _preferences.Set(key.ToString(), newValue);
                    break;

                case SettingKey.IncAssignmentPasswordCheckRequired:
                    _isWdTesting = newValue;
                    break;
            }
        }

        public Uri GetApiUri()
        {
            var apiUri = GetSetting(SettingKey.ApiUri);
            var uri = ParseUri(apiUri);
            _logger.Debug($"Current Api Uri:{uri}");
            return uri;
        }

        internal Uri ParseUri(string urlValue)
        {
            _logger.Debug("ParseUri urlValue:" + urlValue);
            if (Uri.TryCreate(urlValue, UriKind.Absolute, out Uri url))
            {
                if ((url.Scheme == Uri.UriSchemeHttps || url.Scheme == Uri.UriSchemeHttp)
                    && Uri.TryCreate(url, "/", out url))
                {
                    return url;
                }
            }
            else
            {
                if (!urlValue.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                    && !urlValue.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                    && Uri.TryCreate("https://" + urlValue, UriKind.Absolute, out url)
                    && Uri.TryCreate(url, "/", out url))
                {
                    return url;
                }
            }

            return null;
        }

        /// <summary>
        /// Logs and swallows any storage exception, so GetSetting returns null instead of throwing.
        /// </summary>
        private async Task<string> GetPasswordAsync()
        {
            try
            {
                return await _securedStorageWrapper.GetAsync(SettingKey.Password.ToString()).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Exception occured while getting password from SecureStorage");
            }

            return null;
        }

        private async Task SetPasswordAsync(string password)
        {
            try
            {
                await _securedStorageWrapper.SetAsync(SettingKey.Password.ToString(), password).ConfigureAwait(false);
                // Runs only after the secure write succeeds; the timestamp is UTC in invariant
                // format.
                SetSetting(SettingKey.PasswordLastSet, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Exception occured while setting password into SecureStorage");
            }
        }

        public IList<KeyValuePair<string, string>> GetBlockedSurveys()
        {
            var currentBlockedList = CreateBlockedList(GetSetting(SettingKey.BlockedSurveys));

            _logger.Debug($"Get Current Blocked survey List:{currentBlockedList}");

            return currentBlockedList;
        }

        /// <summary>
        /// Null or empty input gives a new empty list. Otherwise the text must be a JSON array of
        /// key/value pairs, and malformed JSON makes Json.NET throw.
        /// </summary>
        internal static IList<KeyValuePair<string, string>> CreateBlockedList(string stringBlocked)
        {
            if (!string.IsNullOrEmpty(stringBlocked))
            {
                return JsonConvert.DeserializeObject<IList<KeyValuePair<string, string>>>(stringBlocked);
            }
            else
            {
                return new List<KeyValuePair<string, string>>();
            }
        }

        /// <summary>
        /// Goes through SetSetting, so the list is kept as a JSON string under the BlockedSurveys
        /// preference.
        /// </summary>
        public void SetBlockedSurveys(IList<KeyValuePair<string, string>> newBlockedSurveysList)
        {
            var newBlocketSurveyString = CreateBlockedSurveysString(newBlockedSurveysList);
            _logger.Debug("Set Current Blocked survey List:" + newBlocketSurveyString);
            SetSetting(SettingKey.BlockedSurveys, newBlocketSurveyString);
        }

        public IList<KeyValuePair<string, string>> GetBlockedSamplingPoints()
        {
            var currentBlockedList = CreateBlockedList(GetSetting(SettingKey.BlockedSamplingPoints));

            _logger.Debug($"Get Current Blocked SamplingPoints List:{currentBlockedList}");

            return currentBlockedList;
        }

        public void SetBlockedSamplingPoints(IList<KeyValuePair<string, string>> newBlockedSamplingPointsList)
        {
            // Uses the same serializer as the survey list; only the target key differs.
            var newBlockedSamplingPointString = CreateBlockedSurveysString(newBlockedSamplingPointsList);
            _logger.Debug("Set Current Blocked SamplingPoints List:" + newBlockedSamplingPointString);
            SetSetting(SettingKey.BlockedSamplingPoints, newBlockedSamplingPointString);
        }

        /// <summary>
        /// A null list is stored as "[]" rather than as JSON null, so CreateBlockedList later reads
        /// it back as an empty list.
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
}

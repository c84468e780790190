/*
 * Defines the named settings and a manager that reads and writes them as strings or bools, returns
 * the API address as a Uri, and keeps blocked surveys and sampling points as lists of key-value
 * pairs.
 */
namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// SettingKey members have no explicit values, so each one's number is its position: ApiUrl is
    /// 0, ApiEditUrl is 1, and so on. Inserting a member shifts every later number, which matters
    /// wherever a key is kept as a number.
    /// </summary>
    public enum SettingKey
    {
        ApiUrl,

        ApiEditUrl,

        EditDeviceId,

        StoredLastAppUpdateTime,

        CopyAddress,

        CopyAddressValue,

        SyncDb,

        SpeedupDeviceRendering,

        EnableInterviewAutomatedStoring,

        SyncMode,

        LoggingLevel,

        BuildCommit,

        VersionInfo,

        LastDomainName,

        LastUserName,

        Password,

        PasswordStoreTime,

        PrivacyPolicyAccepted,

        BlockedSurveys,

        BlockedSamplingpoints,

        LastVersionCode,

        AppCenterSecretName,

        ScrollToPrevious,

        WdTesting,

        InterviewingKeyboardBehavior,

        WebServer,

        UseOldQuotaPage,

        ShowAllAddresses,

        // The keys the MAUI app and its settings manager read and write.
        AppUserName,

        AskToCopyAddress,

        BuildNumber,

        ConfirmToStartSyncWhenDeviceIsArmed,

        DevelopmentTools,

        DeviceSignInDomain,

        DontAskToCopyAddressUntilOtherThan,

        EnableKeyboardResizeMode,

        FormulaEditorEnabled,

        FormulaJumpSettingsAllowed,

        IsDeviceSignIn,

        IsSecurityAdministrator,

        LastWorkingAddress,

        LoggingValue,

        MultiLevelQuotasEnabled,

        Offline,

        SampleScope,

        ScrollToCurrentAddress,

        ShowNavigationBar,

        ShowScreenMessages,

        SyncPerformanceLevel,

        Version,

        WdAppKey,

        /// <summary>
        /// The app store page the new-version check reads and links to.
        /// </summary>
        AppRepository
    }

    public interface ISettingsManager
    {
        string GetSetting(SettingKey key);

        /// <summary>
        /// GetBool and SetBool are typed counterparts of GetSetting and SetSetting for the same
        /// keys.
        /// </summary>
        bool GetBool(SettingKey key);

        void SetSetting(SettingKey key, string newValue);

        void SetBool(SettingKey key, bool newValue);

        /// <summary>
        /// AuthenticationHandler passes this Uri to the user lookup and saves it as the user's
        /// synchronization URL, so after this setting changes, sign-in looks users up under the new
        /// value.
        /// </summary>
        Uri GetApiUri();

        IList<KeyValuePair<string, string>> GetBlockedSurveys();

        IList<KeyValuePair<string, string>> GetBlockedSamplingPoints();

        void SetBlockedSurveys(IList<KeyValuePair<string, string>> newBlockedSurveysList);

        void SetBlockedSamplingPoints(IList<KeyValuePair<string, string>> newBlockedSamplingPointsList);
    }
}

/*
 * Moves stored preferences, once, from old snake_case keys to keys named after SettingKey members.
 * Each old key that exists is read with a type chosen by its setting, written under the enum
 * member's name and then removed. Because of the removal, a second run finds nothing to move.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Xamarin.Essentials;

namespace Nfield.Capi.Client.Forms.Core.Settings.Migrations
{
    public static class Capi2020Q4Sprint03
    {
        public static void UpSettings()
        {
            var keyNameMigrationMap = new Dictionary<SettingKey, string>
            {
                {SettingKey.ApiUri, "api_url" },
                {SettingKey.ApiEditUri, "api_edit_url" },
                {SettingKey.EditDeviceId, "edit_device_id" },
                {SettingKey.CopyAddress, "copy_address" },
                {SettingKey.SyncDb, "sync_db" },
                {SettingKey.EnableInterviewAutomatedStoring, "enable_interview_automated_storing" },
                {SettingKey.SyncMode, "sync_mode" },
                {SettingKey.LoggingLevel, "logging_level" },
                {SettingKey.SettingsAppVersion, "version_info" },
                {SettingKey.LastDomainSet, "last_domain_name" },
                {SettingKey.LastUserName, "last_user_name" },
                {SettingKey.BlockedSurveys, "blocked_surveys" }
            };

            foreach (var migration in keyNameMigrationMap)
            {
                // Absent old keys are skipped, which leaves any value already stored under the new
                // name unchanged.
                if(!Preferences.ContainsKey(migration.Value)) continue;
                switch (migration.Key)
                {
                    case SettingKey.CopyAddress:
                    case SettingKey.SyncDb:
                    case SettingKey.SettingsDomNameVersion:
                    case SettingKey.EnableInterviewAutomatedStoring:
                        // These keys are read and written as booleans with a false default; every
                        // other mapped key is copied as a string.
                        var boolValue = Preferences.Get(migration.Value, false);
                        Preferences.Set(migration.Key.ToString(), boolValue);
                        break;
                    default:
                        var stringValue = Preferences.Get(migration.Value, string.Empty);
                        Preferences.Set(migration.Key.ToString(), stringValue);
                        break;
                }

                // The old key is deleted only after its value has been written under the new name.
                Preferences.Remove(migration.Value);
            }
        }
    }
}

/*
 * Moves stored preferences from older snake_case key names to keys named after the SettingKey enum
 * members. Each old key that exists is read, written under the new name with the matching type,
 * and then removed. Keys that are not present are skipped. Because old keys are deleted after they
 * are copied, running the migration a second time finds nothing left to move.
 */
using System.Collections.Generic;
using Microsoft.Maui.Storage;
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Maui.Core.Settings.Migrations;

public static class Capi2020Q4Sprint03
{
    public static void UpSettings()
    {
        // Maps each new key to its old stored name. SettingKey.LoggingValue takes the value that
        // was stored under "logging_level".
        var isSettingMigrated = new Dictionary<SettingKey, string>
            {
                { SettingKey.ApiUrl, "api_url"},
                { SettingKey.ApiEditUrl, "api_edit_url"},
                { SettingKey.EditDeviceId, "edit_device_id" },
                { SettingKey.CopyAddress, "copy_address"},
                { SettingKey.SyncDb, "sync_db"},
                { SettingKey.SyncMode, "sync_mode"},
                { SettingKey.LoggingValue, "logging_level"},
                { SettingKey.Version, "version_info" },
                { SettingKey.LastDomainName, "last_domain_name" },
                { SettingKey.LastUserName, "last_user_name" },
                { SettingKey.BlockedSurveys, "blocked_surveys" },
            };

        foreach (var item in isSettingMigrated)
        {
            // Only keys still stored under the old name are copied, so an existing value under the
            // new name is overwritten only when an old value is present.
            if (Preferences.ContainsKey(item.Value))
            {
                bool boolValue;
                string value;
                switch (item.Key)
                {
                    // CopyAddress and SyncDb are copied as bools, with false as the default. Every
                    // other mapped key is copied as a string, with an empty default.
                    case SettingKey.CopyAddress:
                    case SettingKey.SyncDb:
                    case SettingKey.FormulaEditorEnabled:
                        boolValue = Preferences.Get(item.Value, false);
                        Preferences.Set(item.Key.ToString(), boolValue);
                        break;
                    default:
                        value = Preferences.Get(item.Value, string.Empty);
                        Preferences.Set(item.Key.ToString(), value);
                        break;
                }
                // The old key is removed only after the new value has been written.
                Preferences.Remove(item.Value);
            }
        }
    }
}

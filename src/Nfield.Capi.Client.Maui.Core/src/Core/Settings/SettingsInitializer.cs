/*
 * Runs settings migrations when the app version code changes and then stores the current code. For
 * example, last 575 and current 600 runs the migration and stores 600, while last 600 and current
 * 610 only stores 610.
 */
using Microsoft.Maui.Storage;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Core.Settings.Migrations;
using Serilog;

namespace Nfield.Capi.Client.Maui.Core.Settings;

public static class SettingsInitializer
{
    public static void Initialize(ILogger logger, int lastVersionCode, int currentVersionCode)
    {
        TordeRia.Ensure.ArgumentNotNull(logger, nameof(logger));

        // When the codes are equal nothing is written, not even LastVersionCode.
        if (lastVersionCode == currentVersionCode)
        {
            return;
        }

        if (lastVersionCode < 580)
        {
            logger.Information("Running 'Capi2020Q4Sprint03' migration");
            Capi2020Q4Sprint03.UpSettings();
        }

        Preferences.Set(SettingKey.LastVersionCode.ToString(), currentVersionCode);
    }
}

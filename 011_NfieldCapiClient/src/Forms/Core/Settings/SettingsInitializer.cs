/*
 * Runs preference migrations when the app's version code changes and then records the current
 * code. A last code below 580 triggers the Capi2020Q4Sprint03 key migration. Equal last and
 * current codes return early and write nothing.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Core.Settings.Migrations;
using TordeRia;
using Serilog;
using Xamarin.Essentials;

namespace Nfield.Capi.Client.Forms.Core.Settings
{
    public static class SettingsInitializer
    {
        public static void Initialize(
            ILogger logger,
            int lastVersionCode,
            int currentVersionCode)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            if(lastVersionCode == currentVersionCode) return;

            if (lastVersionCode < 580) // 'Capi2020Q4Sprint03' migration
            {
                logger.Information("Running 'Capi2020Q4Sprint03' migration");
                Capi2020Q4Sprint03.UpSettings();
            }

            Preferences.Set(SettingKey.AppVersionCode.ToString(), currentVersionCode);
        }
    }
}

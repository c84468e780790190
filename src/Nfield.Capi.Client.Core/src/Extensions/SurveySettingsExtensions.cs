/*
 * Reads named survey settings and converts their text value to a requested type. A missing setting
 * or a failed conversion yields the type's default value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Extensions
{
    internal static class SurveySettingsExtensions
    {
        internal static T GetSettingValue<T>(this IEnumerable<SurveySettingModel> settings, string settingName)
        {
            T value = default(T);
            // Names match ignoring case. SingleOrDefault throws when two settings match under that
            // rule.
            var setting = settings.SingleOrDefault(s => s.Setting.Equals(settingName, StringComparison.OrdinalIgnoreCase));
            if (setting != null)
            {
                try
                {
                    // Conversion uses the invariant culture. Any exception is swallowed, so a
                    // value such as "yes" read as bool returns false.
                    value = (T)Convert.ChangeType(setting.Value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch
                {
                    value = default(T);
                }
            }

            return value;
        }

        /// <summary>
        /// The survey's AutomaticSynchronization setting; false when it is missing.
        /// </summary>
        internal static bool IsAutoSyncEnabled(this IEnumerable<SurveySettingModel> settings)
        {
            return settings.GetSettingValue<bool>(TordeRia.Nfield.SurveySettingDefinition.SurveyAutomaticSynchronization);
        }
    }
}

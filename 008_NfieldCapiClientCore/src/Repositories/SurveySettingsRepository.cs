/*
 * Reads and writes per-survey name/value settings in the SurveySettings table of the current
 * domain database. Reads fetch either one setting by survey and name, returning null when it is
 * absent, or all settings of a survey; GetSurveyType builds on the single-setting read. StoreData
 * upserts a batch in one transaction by trying an UPDATE for each setting and calling InsertData
 * on the same connection when no row changed. DeleteSettings removes the listed settings by their
 * own survey ids in a transaction, while DeleteSettingsForSurvey clears a whole survey in one
 * statement.
 */
using System.Collections.Generic;
using System.Data;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.Nfield;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    [Binding(typeof(ISurveySettingsRepository))]
    public class SurveySettingsRepository : RepositoryBase, ISurveySettingsRepository
    {
        /// <summary>
        /// Every reader and non-query execution in this class runs through this helper.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SurveySettingsRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");

            _retry = retry;
        }

        /// <summary>
        /// Derives the type from one stored setting by wrapping it in a temporary Survey whose
        /// Settings list holds only that entry and letting that Survey's SurveyType method
        /// interpret it. When the setting row is absent, the list holds a single null entry, and
        /// the result is whatever SurveyType makes of that.
        /// </summary>
        public SurveyType GetSurveyType(string surveyId)
        {
            var setting = GetSurveySetting(surveyId, SurveySettingDefinition.SurveyType);
            return new Survey {Settings = new List<SurveySetting> {setting}}.SurveyType();
        }

        /// <summary>
        /// Returns the matching setting, or null when the survey has no setting with that name.
        /// Returning from inside the using blocks still disposes the reader, command and
        /// connection.
        /// </summary>
        public SurveySetting GetSurveySetting(string surveyId, string settingName)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        SELECT
                            SurveyId,
                            Setting,
                            Value
                        FROM
                            SurveySettings
                        WHERE
                            SurveyId = @surveyId AND
                            Setting = @settingName";

                    command.AddInputParameter("surveyId", surveyId, DbType.String);
                    command.AddInputParameter("settingName", settingName, DbType.String);

                    using (var reader = _retry.RetryReader(command))
                    {
                        // Uses if rather than while, so at most one row becomes a setting even
                        // when several match.
                        if (reader.Read())
                        {
                            return new SurveySetting 
                                {
                                    SurveyId = reader.GetStringColumn("SurveyId", null),
                                    Setting = reader.GetStringColumn("Setting", null),
                                    Value = reader.GetStringColumn("Value", null)
                                };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every setting of the survey in a list built before the connection closes; a
        /// survey without rows yields an empty list.
        /// </summary>
        public IEnumerable<SurveySetting> GetSurveySettings(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            var settings = new List<SurveySetting>();

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        SELECT
                            SurveyId,
                            Setting,
                            Value
                        FROM
                            SurveySettings
                        WHERE
                            SurveyId = @surveyId";

                    command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));

                    using (var reader = _retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            // Read by position, so indexes 0, 1 and 2 must stay in step with the
                            // SurveyId, Setting, Value order of the SELECT above. Unlike
                            // GetSurveySetting, these columns are read without GetStringColumn's
                            // null argument.
                            settings.Add(
                                new SurveySetting
                                    {
                                        SurveyId = reader.GetString(0),
                                        Setting = reader.GetString(1),
                                        Value = reader.GetString(2),
                                    });
                        }
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Each setting is matched on its own SurveyId and Setting, so one call can delete settings
        /// from several surveys. A pair that matches no row is passed over and logs a Count of 0.
        /// All deletes run under one transaction that is committed after the loop.
        /// </summary>
        public void DeleteSettings(IEnumerable<SurveySetting> settings)
        {
            Ensure.ArgumentNotNull(settings, "settings");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var setting in settings)
                    {
                        using (IDbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.Text;
                            command.CommandText = @"
                                DELETE FROM
                                    SurveySettings
                                WHERE
                                    SurveyId = @surveyId AND
                                    Setting = @setting";

                            command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", setting.SurveyId, DbType.String, ParameterDirection.Input, command));
                            command.Parameters.Add(RepositoryUtils.CreateParameter("setting", setting.Setting, DbType.String, ParameterDirection.Input, command));

                            var count = _retry.RetryNonQuery(command);

                            Log.WithCustomProperty("SurveyId", setting.SurveyId).WithCustomProperty("Count", count).Debug("Settings deleted");
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Removes all settings of one survey in a single statement without a transaction, whereas
        /// DeleteSettings targets individual names.
        /// </summary>
        public void DeleteSettingsForSurvey(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        DELETE FROM
                            SurveySettings
                        WHERE
                            SurveyId = @surveyId";

                    command.AddInputParameter("surveyId", surveyId, DbType.String);

                    var count = _retry.RetryNonQuery(command);
                    Log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("Count", count).Debug("Settings deleted");
                }
            }
        }

        /// <summary>
        /// Upserts each setting: the update runs first, and the insert runs only when the update
        /// touched no rows. For example, storing a Value for an existing (S1, A) row updates one
        /// row and skips the insert, while (S1, B) updates 0 rows, so InsertData adds it. If a
        /// batch names the same pair twice, the first occurrence inserts and the second updates, so
        /// the later value wins. Commit happens after the last setting.
        /// </summary>
        public void StoreData(IEnumerable<SurveySetting> settings)
        {
            Ensure.ArgumentNotNull(settings, "setting");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var setting in settings)
                    {
                        var isUpdated = false;

                        // Try update
                        using (IDbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.Text;
                            command.CommandText = @"
                                UPDATE
                                    SurveySettings
                                SET
                                    Value = @value
                                WHERE
                                    SurveyId = @surveyId AND
                                    Setting = @setting";

                            command.Parameters.Add(RepositoryUtils.CreateParameter("value", setting.Value, DbType.String, ParameterDirection.Input, command));
                            command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", setting.SurveyId, DbType.String, ParameterDirection.Input, command));
                            command.Parameters.Add(RepositoryUtils.CreateParameter("setting", setting.Setting, DbType.String, ParameterDirection.Input, command));

                            var count = _retry.RetryNonQuery(command);

                            Log.WithCustomProperty("SurveyId", setting.SurveyId).WithCustomProperty("Count", count).Debug("Settings updated");

                            // A count above 0 means the row existed. Only a count of 0, meaning no
                            // row has this survey and setting name, falls through to the insert.
                            isUpdated = count > 0;
                        }

                        if (!isUpdated)
                        {
                            // Insert if update fails
                            InsertData(connection, setting);
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Writes one row on the connection StoreData already opened, inside its transaction scope;
        /// it opens and commits nothing itself. StoreData reaches it only after an update changed
        /// no rows for this survey and setting name.
        /// </summary>
        private void InsertData(IDbConnection connection, SurveySetting setting)
        {
            Ensure.ArgumentNotNull(setting, "setting");

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;

                command.CommandText = @"
                        INSERT INTO
                            SurveySettings
                        (
                            SurveyId,
                            Setting,
                            Value)
                        VALUES (
                            @surveyId,
                            @setting,
                            @value)";

                command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", setting.SurveyId, DbType.String, ParameterDirection.Input, command));
                command.Parameters.Add(RepositoryUtils.CreateParameter("setting", setting.Setting, DbType.String, ParameterDirection.Input, command));
                command.Parameters.Add(RepositoryUtils.CreateParameter("value", setting.Value, DbType.String, ParameterDirection.Input, command));

                var count = _retry.RetryNonQuery(command);

                Log.WithCustomProperty("SurveyId", setting.SurveyId).WithCustomProperty("Count", count).Debug("Settings inserted");
            }
        }
    }
}

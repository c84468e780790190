/*
 * Reads and writes per-survey name/value settings in the SurveySettings table of the current
 * domain database. Most public methods open their own connection, but one GetSurveySettings
 * overload runs on a connection the caller supplies. StoreData upserts: for each setting it first
 * runs an UPDATE and runs an INSERT only when no row changed, all on one connection after
 * beginning a transaction. DeleteSettings removes the listed names in the same way, one command
 * per setting. GetSurveyType reads a single setting and passes it to the SurveyTypeFromSettings
 * extension.
 */
namespace Nfield.Capi.Client.Core.Repositories
{
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using Nfield.Capi.Client.Core.DataAccess;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Utilities;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    using Serilog;

    [ExcludeFromCodeCoverage]
    [Binding(typeof(ISurveySettingsRepository))]
    public class SurveySettingsRepository : RepositoryBase, ISurveySettingsRepository
    {
        /// <summary>
        /// Executes every reader and non-query in this class; the constructor rejects a null value.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SurveySettingsRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, nameof(retry));
            _retry = retry;
        }

        /// <summary>
        /// Reads only the SurveyType setting and wraps it in a one-element list, the form the
        /// SurveyTypeFromSettings extension takes. When the setting is missing, that list holds a
        /// single null element.
        /// </summary>
        public SurveyType GetSurveyType(string surveyId)
        {
            var setting = GetSurveySetting(surveyId, SurveySettingDefinition.SurveyType);
            return new List<SurveySettingModel> { setting }.SurveyTypeFromSettings();
        }

        /// <summary>
        /// Returns a model for the first matching row, or null when there is none. The query also
        /// selects SurveyId, but only Setting and Value are copied into the model.
        /// </summary>
        public SurveySettingModel GetSurveySetting(string surveyId, string settingName)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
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

                RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                RepositoryUtils.AddInputParameter(command, "settingName", settingName, DbType.String);

                using (var reader = _retry.RetryReader(command))
                {
                    // An if is used rather than a loop, so any further matching rows are ignored.
                    if (reader.Read())
                    {
                        return new SurveySettingModel
                                   {
                                       Setting = reader.GetStringColumn("Setting"),
                                       Value = reader.GetStringColumn("Value")
                                   };
                    }

                    // A missing setting gives null, not an empty model.
                    return null;
                }
            }
        }

        /// <summary>
        /// Uses the caller's connection and does not dispose it. The results are already collected
        /// into a list, so the caller may close the connection as soon as this returns.
        /// </summary>
        public IEnumerable<SurveySettingModel> GetSurveySettings(IDbConnection connection, string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));
            Ensure.ArgumentNotNull(connection, nameof(connection));
            return GetSurveySettingsCommand(connection, surveyId);
        }

        /// <summary>
        /// The return happens inside the using block. Because GetSurveySettingsCommand fills a List
        /// before returning, the results stay usable after the connection is disposed.
        /// </summary>
        public IEnumerable<SurveySettingModel> GetSurveySettings(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                return GetSurveySettingsCommand(connection, surveyId);
            }
        }

        /// <summary>
        /// Reads columns by position: 0 is Setting and 1 is Value, matching the SELECT order, so
        /// reordering the columns would swap the fields. It uses GetString rather than
        /// GetStringColumn, so a NULL Value throws here. An unknown survey gives an empty list.
        /// </summary>
        private IEnumerable<SurveySettingModel> GetSurveySettingsCommand(IDbConnection connection, string surveyId)
        {
            var result = new List<SurveySettingModel>();

            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"
                        SELECT
                            Setting,
                            Value
                        FROM
                            SurveySettings
                        WHERE
                            SurveyId = @surveyId";

                // The parameter is built with CreateParameter and added explicitly, not through
                // AddInputParameter as in GetSurveySetting.
                command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));

                using (var reader = _retry.RetryReader(command))
                {
                    while (reader.Read())
                    {
                        result.Add(
                            new SurveySettingModel
                                {
                                    Setting = reader.GetString(0),
                                    Value = reader.GetString(1)
                                });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs one DELETE per listed setting, matching on its Setting name only; the Value in each
        /// model is ignored. A name with no row deletes nothing, and an empty list just commits an
        /// empty transaction.
        /// </summary>
        public void DeleteSettings(string surveyId, IEnumerable<SurveySettingModel> settings)
        {
            Ensure.ArgumentNotNull(settings, nameof(settings));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var setting in settings)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = @"
                                DELETE FROM
                                    SurveySettings
                                WHERE
                                    SurveyId = @surveyId AND
                                    Setting = @setting";

                        command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));
                        command.Parameters.Add(RepositoryUtils.CreateParameter("setting", setting.Setting, DbType.String, ParameterDirection.Input, command));

                        var deleteCount = _retry.RetryNonQuery(command);
                        Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", deleteCount).Debug("Settings deleted");
                    }
                }

                // Commit runs only after every per-setting delete has returned.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Removes all of the survey's settings in a single statement, with no transaction.
        /// </summary>
        public void DeleteSettingsForSurvey(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"
                        DELETE FROM
                            SurveySettings
                        WHERE
                            SurveyId = @surveyId";

                RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                var deleteCount = _retry.RetryNonQuery(command);
                Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", deleteCount).Debug("Settings deleted");
            }
        }

        /// <summary>
        /// Upserts each setting. For example, with a stored row A=1 and input A=2 and B=3, the
        /// UPDATE for A changes one row and nothing is inserted. The UPDATE for B changes zero
        /// rows, so InsertData adds B=3. The null check reports the argument as "setting".
        /// </summary>
        public void StoreData(string surveyId, IEnumerable<SurveySettingModel> settings)
        {
            Ensure.ArgumentNotNull(settings, "setting");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var setting in settings)
                {
                    bool wasRowUpdated;

                    using (var command = connection.CreateCommand())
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

                        command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));
                        command.Parameters.Add(RepositoryUtils.CreateParameter("setting", setting.Setting, DbType.String, ParameterDirection.Input, command));
                        command.Parameters.Add(RepositoryUtils.CreateParameter("value", setting.Value, DbType.String, ParameterDirection.Input, command));

                        var updateCount = _retry.RetryNonQuery(command);
                        Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", updateCount).Debug("Settings updated");

                        // Any positive affected-row count counts as an update. Zero is the only
                        // signal that the row does not exist yet.
                        wasRowUpdated = updateCount > 0;
                    }

                    // The insert runs on the same connection as the updates, so it falls under the
                    // same transaction that StoreData began.
                    if (!wasRowUpdated)
                    {
                        InsertData(connection, surveyId, setting);
                    }
                }

                // Commit runs only after every setting has been updated or inserted.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Inserts one new setting row on the caller's open connection. It is reached only from
        /// StoreData, after that setting's UPDATE matched no row.
        /// </summary>
        private void InsertData(IDbConnection connection, string surveyId, SurveySettingModel setting)
        {
            Ensure.ArgumentNotNull(setting, nameof(setting));

            using (var command = connection.CreateCommand())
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

                command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));
                command.Parameters.Add(RepositoryUtils.CreateParameter("setting", setting.Setting, DbType.String, ParameterDirection.Input, command));
                command.Parameters.Add(RepositoryUtils.CreateParameter("value", setting.Value, DbType.String, ParameterDirection.Input, command));

                var insertCount = _retry.RetryNonQuery(command);
                // Logs the affected-row count returned by RetryNonQuery, together with the survey
                // id.
                Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", insertCount).Debug("Settings inserted");
            }
        }
    }
}

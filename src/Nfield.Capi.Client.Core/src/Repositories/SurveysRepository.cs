/*
 * Reads and writes survey rows in the Surveys table, and when reading, attaches each survey's
 * settings fetched from ISurveySettingsRepository. Both finders map rows through GetNewSurvey,
 * which reads columns by position, so every SELECT that feeds it must list the ten columns in the
 * same order as SelectSurveys. The write methods are independent single-statement calls:
 * StoreSurvey inserts, UpdateSurvey rewrites every column except the key, UpdateSurveyStatus
 * rewrites only the last-sync flag, and DeleteSurvey removes the row. Each method opens its own
 * connection to the current domain database and executes through ICapiRepositoryRetry.
 */
namespace Nfield.Capi.Client.Core.Repositories
{
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.DataAccess;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Utilities;
    using TordeRia.Logging;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Registered for dependency injection as the ISurveysRepository implementation and excluded
    /// from code-coverage measurement.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [TordeRia.DependencyInjection.Binding(typeof(ISurveysRepository))]
    public class SurveysRepository : RepositoryBase, ISurveysRepository
    {
        /// <summary>
        /// Supplies the Settings attached to each survey returned by FindSurvey and
        /// FindSurveysForDomain.
        /// </summary>
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ISurveyTranslationsRepository _surveyTranslationsRepository;
        private readonly ISurveyParaDataRepository _surveyParaDataRepository;
        /// <summary>
        /// Executes each command: RetryReader feeds the finders, and RetryNonQuery returns the
        /// affected row counts that the write methods log.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        /// <summary>
        /// The column order here is the contract with GetNewSurvey: positions 0 to 9 map SurveyId,
        /// SurveyName, Successful, Unsuccessful, and so on. Adding or reordering a column means
        /// changing GetNewSurvey and the inline copy in FindSurvey as well.
        /// </summary>
        private const string SelectSurveys = @"
                        SELECT
                            SurveyId,
                            SurveyName,
                            Successful,
                            Unsuccessful,
                            WorkPackage,
                            WorkPackageDescription,
                            TestInterviews,
                            DroppedOutInterviews,
                            InterviewerId,
                            IsLastSyncSuccessful
                        FROM
                            Surveys";

        public SurveysRepository(
            Serilog.ILogger logger,
            IDatabaseRegistry databaseRegistry,
            ISurveySettingsRepository surveySettingsRepository,
            ISurveyTranslationsRepository surveyTranslationsRepository,
            ISurveyParaDataRepository surveyParaDataRepository,
            ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            // All four collaborators are required, and a null one is rejected at construction
            // rather than surfacing on first use.
            TordeRia.Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            TordeRia.Ensure.ArgumentNotNull(surveyTranslationsRepository, "surveyTranslationsRepository");
            TordeRia.Ensure.ArgumentNotNull(surveyParaDataRepository, "surveyParaDataRepository");
            TordeRia.Ensure.ArgumentNotNull(retry, "retry");

            this._surveySettingsRepository = surveySettingsRepository;
            this._surveyTranslationsRepository = surveyTranslationsRepository;
            this._surveyParaDataRepository = surveyParaDataRepository;
            this._retry = retry;
        }

        /// <summary>
        /// Returns the survey with the given id with its Settings filled in, or null when no row
        /// matches. A null or empty id is rejected.
        /// </summary>
        public Survey FindSurvey(string surveyId)
        {
            TordeRia.Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            var survey = default(Survey);

            using (var con = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                // Uses the same column list and order as SelectSurveys, with a key filter added,
                // and must stay in step with GetNewSurvey's ordinals.
                cmd.CommandText = @"
                        SELECT
                            SurveyId,
                            SurveyName,
                            Successful,
                            Unsuccessful,
                            WorkPackage,
                            WorkPackageDescription,
                            TestInterviews,
                            DroppedOutInterviews,
                            InterviewerId,
                            IsLastSyncSuccessful
                        FROM
                            Surveys
                        WHERE
                            SurveyId = @surveyId";

                cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, cmd));

                using (var reader = this._retry.RetryReader(cmd))
                {
                    // The loop keeps the last row read, so if several rows matched the id, only
                    // the last would be returned.
                    while (reader.Read())
                    {
                        survey = GetNewSurvey(reader);
                    }
                }
            }

            // Settings are loaded only for a found survey, after this method's connection has been
            // disposed, through the overload that takes just the id.
            if (survey != null)
            {
                survey.Settings = this._surveySettingsRepository.GetSurveySettings(surveyId);
            }

            return survey;
        }

        /// <summary>
        /// Returns every survey row in the current domain database, each with its Settings filled
        /// in. An empty table gives an empty list.
        /// </summary>
        public IEnumerable<Survey> FindSurveysForDomain()
        {
            List<Survey> surveys = new List<Survey>();

            using (var con = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = SelectSurveys;

                // All rows are read into the list and the reader is disposed before any settings
                // query runs, so the settings lookups below can reuse the open connection without
                // a reader still open on it.
                using (var reader = this._retry.RetryReader(cmd))
                {
                    while (reader.Read())
                    {
                        surveys.Add(GetNewSurvey(reader));
                    }
                }

                foreach (var survey in surveys)
                {
                    // Passing con makes the settings lookups share this connection. One settings
                    // query runs per survey, so N surveys cost 1 + N queries.
                    survey.Settings = this._surveySettingsRepository.GetSurveySettings(con, survey.SurveyId);
                }
            }

            Log.WithCustomProperty("Count", surveys.Count)
                .Verbose("Found surveys");

            return surveys;
        }

        /// <summary>
        /// Overwrites every stored column of the row whose SurveyId matches; Settings are not
        /// written. A survey with no stored row updates nothing, and the count of 0 is only logged.
        /// </summary>
        public void UpdateSurvey(Survey survey)
        {
            TordeRia.Ensure.ArgumentNotNull(survey, nameof(survey));

            using (var con = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                        UPDATE
                            Surveys
                        SET
                            SurveyName = @surveyName,
                            Unsuccessful = @unsuccessful,
                            Successful = @successful,
                            WorkPackage = @workPackage,
                            WorkPackageDescription = @workPackageDescription,
                            TestInterviews = @testInterviews,
                            DroppedOutInterviews = @droppedOutInterviews,
                            InterviewerId = @interviewerId,
                            IsLastSyncSuccessful = @isLastSyncSuccessful
                          WHERE
                            SurveyId = @surveyId";

                cmd.AddInputParameter("surveyName", survey.SurveyName, DbType.String);
                cmd.AddInputParameter("unsuccessful", survey.UnsuccessfulCount, DbType.Int32);
                cmd.AddInputParameter("successful", survey.SuccessfulCount, DbType.Int32);
                cmd.AddInputParameter("workPackage", survey.WorkPackage, DbType.String);
                cmd.AddInputParameter("workPackageDescription", survey.WorkPackageDescription, DbType.String);
                cmd.AddInputParameter("testInterviews", survey.TestInterviews, DbType.Int32);
                cmd.AddInputParameter("droppedOutInterviews", survey.DroppedOutInterviews, DbType.Int32);
                cmd.AddInputParameter("interviewerId", survey.InterviewerId, DbType.String);
                cmd.AddInputParameter("surveyId", survey.SurveyId, DbType.String);
                // Parameters are bound by name, so their order here need not match the SET clause.
                cmd.AddInputParameter("isLastSyncSuccessful", survey.IsLastSyncSuccessful, DbType.Boolean);

                int count = this._retry.RetryNonQuery(cmd);
                Log.WithCustomProperty("SurveyId", survey.SurveyId).WithCustomProperty("count", count).Debug("Surveys updated");
            }
        }

        /// <summary>
        /// Writes only IsLastSyncSuccessful, leaving names, counts, work package and interviewer as
        /// stored. A missing row updates nothing and logs a count of 0.
        /// </summary>
        public void UpdateSurveyStatus(Survey survey)
        {
            TordeRia.Ensure.ArgumentNotNull(survey, nameof(survey));

            using (var con = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                        UPDATE
                            Surveys
                        SET
                            IsLastSyncSuccessful = @isLastSyncSuccessful
                          WHERE
                            SurveyId = @surveyId";

                cmd.AddInputParameter("isLastSyncSuccessful", survey.IsLastSyncSuccessful, DbType.Boolean);
                cmd.AddInputParameter("surveyId", survey.SurveyId, DbType.String);

                int count = this._retry.RetryNonQuery(cmd);
                Log.WithCustomProperty("SurveyId", survey.SurveyId).WithCustomProperty("count", count).Debug("Surveys updated");
            }
        }

        /// <summary>
        /// Inserts a new row built from the survey's fields; Settings are not written here. No
        /// existing row with the same SurveyId is checked for beforehand.
        /// </summary>
        public void StoreSurvey(Survey survey)
        {
            TordeRia.Ensure.ArgumentNotNull(survey, nameof(survey));

            using (var con = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                        INSERT INTO
                            Surveys
                        (
                            SurveyId,
                            SurveyName,
                            Unsuccessful,
                            Successful,
                            WorkPackage,
                            WorkPackageDescription,
                            TestInterviews,
                            DroppedOutInterviews,
                            InterviewerId,
                            IsLastSyncSuccessful)
                        VALUES (
                            @surveyId,
                            @surveyName,
                            @unsuccessful,
                            @successful,
                            @workPackage,
                            @workPackageDescription,
                            @testInterviews,
                            @droppedOutInterviews,
                            @interviewerId,
                            @isLastSyncSuccessful)";

                // The INSERT column list puts Unsuccessful before Successful, unlike
                // SelectSurveys, which does no harm because parameters are matched by name.
                cmd.AddInputParameter("surveyId", survey.SurveyId, DbType.String);
                cmd.AddInputParameter("surveyName", survey.SurveyName, DbType.String);
                cmd.AddInputParameter("unsuccessful", survey.UnsuccessfulCount, DbType.Int32);
                cmd.AddInputParameter("successful", survey.SuccessfulCount, DbType.Int32);
                cmd.AddInputParameter("workPackage", survey.WorkPackage, DbType.String);
                cmd.AddInputParameter("workPackageDescription", survey.WorkPackageDescription, DbType.String);
                cmd.AddInputParameter("testInterviews", survey.TestInterviews, DbType.Int32);
                cmd.AddInputParameter("droppedOutInterviews", survey.DroppedOutInterviews, DbType.Int32);
                cmd.AddInputParameter("interviewerId", survey.InterviewerId, DbType.String);
                cmd.AddInputParameter("isLastSyncSuccessful", survey.IsLastSyncSuccessful, DbType.Boolean);

                int count = this._retry.RetryNonQuery(cmd);
                Log.WithCustomProperty("SurveyId", survey.SurveyId).WithCustomProperty("count", count).Debug("Surveys inserted");
                // Any count other than exactly one row is logged as an error but not thrown, so
                // the caller carries on as if the insert succeeded.
                if (count != 1)
                {
                    Log.WithCustomProperty("SurveyId", survey.SurveyId).WithCustomProperty("count", count).Error("Unexpected number of surveys inserted");
                }
            }
        }

        /// <summary>
        /// Deletes only the Surveys row for the id; rows in SurveyTranslations are not touched by
        /// this statement. An unknown id deletes nothing and logs a count of 0.
        /// </summary>
        public void DeleteSurvey(string surveyId)
        {
            using (var con = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                        DELETE FROM
                            Surveys
                        WHERE
                            SurveyId = @surveyId";

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);

                int count = this._retry.RetryNonQuery(cmd);
                Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", count).Debug("Surveys deleted");
            }
        }

        /// <summary>
        /// Maps the reader's current row to a Survey by ordinal, in SelectSurveys order. Column 2
        /// is Successful and column 3 is Unsuccessful, the reverse of the INSERT list. The text
        /// columns at 4, 5 and 8 go through the GetStringColumn extension, while id and name use
        /// GetString directly. Settings are left unset for the caller to fill.
        /// </summary>
        private static Survey GetNewSurvey(IDataReader reader)
        {
            return new Survey
            {
                SurveyId = reader.GetString(0),
                SurveyName = reader.GetString(1),
                SuccessfulCount = reader.GetInt32(2),
                UnsuccessfulCount = reader.GetInt32(3),
                WorkPackage = reader.GetStringColumn(4),
                WorkPackageDescription = reader.GetStringColumn(5),
                TestInterviews = reader.GetInt32(6),
                DroppedOutInterviews = reader.GetInt32(7),
                InterviewerId = reader.GetStringColumn(8),
                IsLastSyncSuccessful = reader.GetBoolean(9),
            };
        }
    }
}

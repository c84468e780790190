/*
 * Reads and writes rows of the Surveys table in the current domain database and also acts as the
 * one entry point for survey settings, translations and paradata, passing those calls on to three
 * injected repositories. FindSurvey and FindSurveysForDomain map each Surveys row to a Survey and
 * then fill its Settings through the settings repository with a separate query, run once the
 * reader and connection are closed. UpdateSurvey, UpdateSurveyStatus, StoreSurvey and DeleteSurvey
 * each open their own connection, run one command through the retry helper and log the affected
 * row count. Of these, only StoreSurvey checks the count, logging an error when it is not exactly
 * one. None of the Surveys writes touch settings or translations; callers must store those
 * separately through the forwarding methods.
 */
using System.Collections.Generic;
using System.Data;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// The attribute names ISurveysRepository as the interface this class is bound to.
    /// </summary>
    [Binding(typeof(ISurveysRepository))]
    public class SurveysRepository : RepositoryBase, ISurveysRepository
    {
        /// <summary>
        /// Serves the settings forwarding methods and also fills Survey.Settings in both find
        /// methods.
        /// </summary>
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        /// <summary>
        /// Used only by the three translation forwarding methods at the end of the class.
        /// </summary>
        private readonly ISurveyTranslationsRepository _surveyTranslationsRepository;
        /// <summary>
        /// Used only by GetParaData.
        /// </summary>
        private readonly ISurveyParaDataRepository _surveyParaDataRepository;
        /// <summary>
        /// Retry helper that executes every Surveys command in this class.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;
        
        /// <summary>
        /// All four dependencies are checked for null before any field is set, so a half-built
        /// instance is never returned.
        /// </summary>
        public SurveysRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ISurveySettingsRepository surveySettingsRepository, 
                                 ISurveyTranslationsRepository surveyTranslationsRepository, ISurveyParaDataRepository surveyParaDataRepository, 
                                 ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            Ensure.ArgumentNotNull(surveyTranslationsRepository, "surveyTranslationsRepository");
            Ensure.ArgumentNotNull(surveyParaDataRepository, "surveyParaDataRepository");
            Ensure.ArgumentNotNull(retry, "retry");
            _surveySettingsRepository = surveySettingsRepository;
            _surveyTranslationsRepository = surveyTranslationsRepository;
            _surveyParaDataRepository = surveyParaDataRepository;
            _retry = retry;
        }

        /// <summary>
        /// Returns the survey with this id, or null when no row matches. Only null is rejected
        /// here, so an empty id simply finds nothing.
        /// </summary>
        public Survey FindSurvey(string surveyId)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");

            Survey survey = null;
            
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The ten columns here match FindSurveysForDomain's SELECT, and both mappings
                    // read them by ordinal.
                    command.CommandText =
                        @"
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
                            SurveyId = @surveyId ";
                    
                    command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String,
                                                                           ParameterDirection.Input, command));
                    
                    using (var reader = _retry.RetryReader(command))
                    {
                        // Each row read replaces survey, so if several rows shared one id the last
                        // one read would be returned.
                        while (reader.Read())
                        {
                            // WorkPackage, WorkPackageDescription and InterviewerId go through the
                            // GetStringColumn extension, while the id and name use GetString
                            // directly; ordinals follow the SELECT order.
                            survey = new Survey()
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
                                    IsLastSyncSuccessful = reader.GetBoolean(9)
                                };
                        }
                    }
                }
            }

            // Settings are loaded only for a found survey, after the reader and connection are
            // closed, so no reader is still open when the settings repository queries.
            if (survey != null)
            {
                survey.Settings = GetSurveySettings(surveyId);
            }

            return survey;
        }

        /// <summary>
        /// Returns every survey in the current domain database, with no filter. Settings cost one
        /// extra query per survey: with three surveys this makes one Surveys query and then three
        /// settings queries.
        /// </summary>
        public IEnumerable<Survey> FindSurveysForDomain()
        {
            var surveys = new List<Survey>();
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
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
                    using (var reader = _retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            surveys.Add(new Survey()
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
                                    IsLastSyncSuccessful = reader.GetBoolean(9)
                                });
                        }
                    }
                }
            }

            // This runs after the reader is closed, so each settings query starts with no reader
            // from this method still open.
            foreach (var survey in surveys)
            {
                survey.Settings = GetSurveySettings(survey.SurveyId);
            }

            // Logged at verbose level, below the debug level the write methods use.
            Log.WithCustomProperty("Count", surveys.Count)
               .Verbose("Found surveys");
            
            return surveys;
        }

        /// <summary>
        /// Overwrites every column except SurveyId for the row whose id matches. When no row
        /// matches, nothing is inserted and the zero count is only logged; Settings on the survey
        /// are not written.
        /// </summary>
        public void UpdateSurvey(Survey survey)
        {
            Ensure.ArgumentNotNull(survey, "survey");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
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
                    command.AddInputParameter("surveyName", survey.SurveyName, DbType.String);
                    command.AddInputParameter("unsuccessful", survey.UnsuccessfulCount, DbType.Int32);
                    command.AddInputParameter("successful", survey.SuccessfulCount, DbType.Int32);
                    command.AddInputParameter("workPackage", survey.WorkPackage, DbType.String);
                    command.AddInputParameter("workPackageDescription", survey.WorkPackageDescription, DbType.String);
                    command.AddInputParameter("testInterviews", survey.TestInterviews, DbType.Int32);
                    command.AddInputParameter("droppedOutInterviews", survey.DroppedOutInterviews, DbType.Int32);
                    command.AddInputParameter("interviewerId", survey.InterviewerId, DbType.String);
                    command.AddInputParameter("surveyId", survey.SurveyId, DbType.String);
                    command.AddInputParameter("isLastSyncSuccessful", survey.IsLastSyncSuccessful, DbType.Boolean);
                    // The returned count is only logged, never checked, so updating a survey that
                    // does not exist fails silently.
                    var result = _retry.RetryNonQuery(command);

                    Log.WithCustomProperty("SurveyId", survey.SurveyId)
                       .WithCustomProperty("Count", result)
                       .Debug("Surveys updated");
                }
            }
        }

        /// <summary>
        /// Writes only IsLastSyncSuccessful for the matching id; every other property of the survey
        /// passed in is ignored.
        /// </summary>
        public void UpdateSurveyStatus(Survey survey)
        {
            Ensure.ArgumentNotNull(survey, "survey");
            
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        UPDATE
                            Surveys
                        SET
                            IsLastSyncSuccessful = @isLastSyncSuccessful
                          WHERE
                            SurveyId = @surveyId";
                    command.AddInputParameter("isLastSyncSuccessful", survey.IsLastSyncSuccessful, DbType.Boolean);
                    command.AddInputParameter("surveyId", survey.SurveyId, DbType.String);
                    var result = _retry.RetryNonQuery(command);

                    Log.WithCustomProperty("SurveyId", survey.SurveyId)
                       .WithCustomProperty("Count", result)
                       .Debug("Surveys updated");
                }
            }
        }

        /// <summary>
        /// Inserts a new Surveys row from every survey field, without first checking whether the id
        /// already exists. Settings on the survey are not stored here; StoreSettings does that.
        /// </summary>
        public void StoreSurvey(Survey survey)
        {
            Ensure.ArgumentNotNull(survey, "survey");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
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

                    command.AddInputParameter("surveyId", survey.SurveyId, DbType.String);
                    command.AddInputParameter("surveyName", survey.SurveyName, DbType.String);
                    command.AddInputParameter("unsuccessful", survey.UnsuccessfulCount, DbType.Int32);
                    command.AddInputParameter("successful", survey.SuccessfulCount, DbType.Int32);
                    command.AddInputParameter("workPackage", survey.WorkPackage, DbType.String);
                    command.AddInputParameter("workPackageDescription", survey.WorkPackageDescription, DbType.String);
                    command.AddInputParameter("testInterviews", survey.TestInterviews, DbType.Int32);
                    command.AddInputParameter("droppedOutInterviews", survey.DroppedOutInterviews, DbType.Int32);
                    command.AddInputParameter("interviewerId", survey.InterviewerId, DbType.String);
                    command.AddInputParameter("isLastSyncSuccessful", survey.IsLastSyncSuccessful, DbType.Boolean);
                    var result = _retry.RetryNonQuery(command);

                    Log.WithCustomProperty("SurveyId", survey.SurveyId)
                       .WithCustomProperty("Count", result)
                       .Debug("Surveys inserted");

                    // Any count other than one is logged as an error but not thrown, so the caller
                    // carries on as if the insert succeeded.
                    if (result != 1)
                    {
                        Log.WithCustomProperty("SurveyId", survey.SurveyId)
                           .WithCustomProperty("Count", result)
                           .Error("Unexpected number of surveys inserted");
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the Surveys row for this id; settings, translations and paradata rows for
        /// the survey are left to their own delete calls.
        /// </summary>
        public void DeleteSurvey(string surveyId)
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        DELETE FROM
                            Surveys
                        WHERE
                            SurveyId = @surveyId";

                    command.AddInputParameter("surveyId", surveyId, DbType.String);
                    // The count is only logged, so deleting an id that is not stored has no other
                    // effect.
                    var result = _retry.RetryNonQuery(command);

                    Log.WithCustomProperty("SurveyId", surveyId)
                       .WithCustomProperty("Count", result)
                       .Debug("Surveys deleted");
                }
            }
        }

        /// <summary>
        /// A null survey throws; only its SurveyId is passed on, and interviewId goes through
        /// unchecked.
        /// </summary>
        public IEnumerable<SurveyParaData> GetParaData(Survey survey, string interviewId)
        {
            Ensure.ArgumentNotNull(survey, "survey");
            return _surveyParaDataRepository.GetParaData(survey.SurveyId, interviewId);
        }

        /// <summary>
        /// Each settings and translations method below hands its argument unchanged to the matching
        /// repository.
        /// </summary>
        public void DeleteSettings(IEnumerable<SurveySetting> settings)
        {
            _surveySettingsRepository.DeleteSettings(settings);
        }

        /// <summary>
        /// Forwards to the settings repository's StoreData.
        /// </summary>
        public void StoreSettings(IEnumerable<SurveySetting> settings)
        {
            _surveySettingsRepository.StoreData(settings);
        }

        /// <summary>
        /// Also called by both find methods to fill Survey.Settings.
        /// </summary>
        public IEnumerable<SurveySetting> GetSurveySettings(string surveyId)
        {
            return _surveySettingsRepository.GetSurveySettings(surveyId);
        }

        public void DeleteTranslations(IEnumerable<SurveyTranslations> translations)
        {
            _surveyTranslationsRepository.DeleteTranslations(translations);
        }

        /// <summary>
        /// Forwards to the translations repository's StoreData, which updates or inserts each item
        /// in one transaction.
        /// </summary>
        public void StoreTranslations(IEnumerable<SurveyTranslations> translations)
        {
            _surveyTranslationsRepository.StoreData(translations);
        }

        /// <summary>
        /// Forwards to the translations repository, which rejects a null or empty id.
        /// </summary>
        public IEnumerable<SurveyTranslations> GetSurveyTranslations(string surveyId)
        {
            return _surveyTranslationsRepository.GetSurveyTranslations(surveyId);
        }
    }
}

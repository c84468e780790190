/*
 * Keeps the SurveyTranslations table of the current domain database in step with lists of
 * translations, each row keyed by survey id, language name and translation name. StoreData works
 * as an upsert per item: it runs an UPDATE on the key triple and, only when no row changed, calls
 * the private InsertData on the same open connection. DeleteTranslations and StoreData each open
 * one connection, begin a transaction and commit only after the whole list has been processed, so
 * an exception partway through never reaches the commit. Every command runs through the injected
 * retry helper, and each write logs its affected row count at debug level.
 */
using System.Collections.Generic;
using System.Data;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// The attribute names ISurveyTranslationsRepository as the interface this class is bound to.
    /// </summary>
    [Binding(typeof(ISurveyTranslationsRepository))]
    public class SurveyTranslationsRepository : RepositoryBase, ISurveyTranslationsRepository
    {
        /// <summary>
        /// Retry helper that executes every command in this class, both row-count writes and
        /// readers.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SurveyTranslationsRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            // A missing retry helper is rejected here rather than at the first database call.
            Ensure.ArgumentNotNull(retry, "retry");
            _retry = retry;
        }

        /// <summary>
        /// Removes one row per item, matching all three key columns, so a row with the same survey
        /// and language but another translation name stays. A null list throws; an empty list still
        /// opens a connection and begins and commits a transaction, with no commands run.
        /// </summary>
        public void DeleteTranslations(IEnumerable<SurveyTranslations> translations)
        {
            Ensure.ArgumentNotNull(translations, "translations");

            // A fresh connection is opened per call and disposed when the using block ends.
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var translation in translations)
                    {
                        // A new command is built for each item, so each DELETE carries exactly its
                        // own three parameters and none pile up on a reused command.
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.Text;
                            command.CommandText =
                                @"
                                DELETE FROM
                                    SurveyTranslations
                                WHERE
                                    SurveyId= @surveyId AND
                                    LanguageName = @languageName AND
                                    TranslationName = @translationName";
                            // Key values are bound as string parameters and are never spliced into
                            // the SQL text.
                            command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", translation.SurveyId, DbType.String,
                                                                          ParameterDirection.Input, command));
                            command.Parameters.Add(RepositoryUtils.CreateParameter("languageName", translation.LanguageName, DbType.String,
                                                                          ParameterDirection.Input, command));
                            command.Parameters.Add(RepositoryUtils.CreateParameter("translationName", translation.TranslationName, DbType.String,
                                                                          ParameterDirection.Input, command));
                            // The returned count is only logged; a key that matches no row is not
                            // treated as an error.
                            var result = _retry.RetryNonQuery(command);

                            Log.WithCustomProperty("SurveyId", translation.SurveyId)
                               .WithCustomProperty("LanguageName", translation.LanguageName)
                               .WithCustomProperty("TranslationName", translation.TranslationName)
                               .WithCustomProperty("Count", result)
                               .Debug("Translations deleted");
                        }
                    }
                    // The commit comes after the loop, once every item has been handled.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Inserts one row with all four columns on a connection the caller has already opened.
        /// StoreData calls it only after an UPDATE on the same key changed nothing.
        /// </summary>
        private void InsertData(IDbConnection connection, SurveyTranslations translation)
        {
            Ensure.ArgumentNotNull(translation, "translation");
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText =
                    @"
                    INSERT INTO
                        SurveyTranslations
                    (
                        SurveyId,
                        LanguageName,
                        TranslationName,
                        TranslationText)
                    VALUES (
                        @surveyId,
                        @languageName,
                        @translationName,
                        @translationText)";
                command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", translation.SurveyId, DbType.String,
                                                                       ParameterDirection.Input, command));
                command.Parameters.Add(RepositoryUtils.CreateParameter("languageName",
                                                                       translation.LanguageName, DbType.String,
                                                                       ParameterDirection.Input, command));
                command.Parameters.Add(RepositoryUtils.CreateParameter("translationName",
                                                                       translation.TranslationName, DbType.String,
                                                                       ParameterDirection.Input, command));
                command.Parameters.Add(RepositoryUtils.CreateParameter("translationText", translation.TranslationText,
                                                                       DbType.String, ParameterDirection.Input, command));
                // The returned count goes to the debug log only; it is not checked.
                var result = _retry.RetryNonQuery(command);

                Log.WithCustomProperty("SurveyId", translation.SurveyId)
                   .WithCustomProperty("LanguageName", translation.LanguageName)
                   .WithCustomProperty("TranslationName", translation.TranslationName)
                   .WithCustomProperty("Count", result)
                   .Debug("Translations inserted");
            }
        }

        /// <summary>
        /// Upserts each translation. Example: with A already stored and B new, A's UPDATE returns
        /// 1, so updated is true and nothing is inserted, while B's UPDATE returns 0, so InsertData
        /// adds B. If the same key appears twice, the second pass runs on the same connection and
        /// updates the row the first pass inserted, so the later text wins.
        /// </summary>
        public void StoreData(IEnumerable<SurveyTranslations> translations)
        {
            Ensure.ArgumentNotNull(translations, "translations");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var translation in translations)
                    {
                        // Declared outside the using block so the insert decision is made after
                        // the UPDATE command is disposed.
                        bool updated;
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.Text;
                            command.CommandText =
                                @"
                                UPDATE
                                    SurveyTranslations
                                SET
                                    TranslationText = @translationText
                                WHERE
                                    SurveyId = @surveyId AND
                                    LanguageName = @languageName AND
                                    TranslationName = @translationName";

                            command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", translation.SurveyId, DbType.String,
                                                                          ParameterDirection.Input, command));
                            command.Parameters.Add(RepositoryUtils.CreateParameter("languageName", translation.LanguageName, DbType.String,
                                                                          ParameterDirection.Input, command));
                            command.Parameters.Add(RepositoryUtils.CreateParameter("translationName", translation.TranslationName, DbType.String,
                                                                          ParameterDirection.Input, command));
                            command.Parameters.Add(RepositoryUtils.CreateParameter("translationText", translation.TranslationText, DbType.String,
                                                                          ParameterDirection.Input, command));
                            var results = _retry.RetryNonQuery(command);

                            Log.WithCustomProperty("SurveyId", translation.SurveyId)
                               .WithCustomProperty("LanguageName", translation.LanguageName)
                               .WithCustomProperty("TranslationName", translation.TranslationName)
                               .WithCustomProperty("Count", results)
                               .Debug("Translations updated");

                            // Any positive count means the row existed and now carries the new
                            // text.
                            updated = results > 0;
                        }
                        // No row was matched, so the translation is inserted on the same
                        // connection inside the loop.
                        if (!updated)
                        {
                            InsertData(connection, translation);
                        }
                    }
                    // The commit runs once, after every item has been updated or inserted.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Returns every translation stored for one survey; a null or empty id throws. Rows are
        /// copied into a list before the connection closes, so the result can be used after the
        /// call; with no matching rows it is an empty list.
        /// </summary>
        public IEnumerable<SurveyTranslations> GetSurveyTranslations(string surveyId) 
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            var translations = new List<SurveyTranslations>();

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
                            LanguageName,
                            TranslationName,
                            TranslationText
                        FROM
                            SurveyTranslations
                        WHERE
                            SurveyId = @surveyId ";
                    
                    command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String,
                                                                           ParameterDirection.Input, command));
                    
                    // The reader from the retry helper is disposed before the connection it reads
                    // from.
                    using (var reader = _retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            // Ordinals 0 to 3 follow the column order of the SELECT above;
                            // reordering the SELECT means changing these indexes too.
                            translations.Add(new SurveyTranslations()
                                {
                                    SurveyId = reader.GetString(0),
                                    LanguageName = reader.GetString(1),
                                    TranslationName = reader.GetString(2),
                                    TranslationText = reader.GetString(3)
                                });
                        }
                    }
                }
            }

            return translations;
        }
    }
}

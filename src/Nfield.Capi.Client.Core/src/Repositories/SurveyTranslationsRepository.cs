/*
 * Persists per-survey translation texts in the SurveyTranslations table, keyed by survey id,
 * language name and translation name. StoreData works as an upsert: for each translation it tries
 * an UPDATE and, only when no row matched, calls InsertData on the same open connection, all
 * inside one transaction that is committed after the loop. DeleteTranslations removes rows one key
 * at a time in the same way, and GetSurveyTranslations reads all of a survey's rows back into
 * models. Every statement is executed through the injected ICapiRepositoryRetry, and each row
 * count is logged per item.
 */
namespace Nfield.Capi.Client.Core.Repositories
{
    using Nfield.Capi.Client.Core.DataAccess;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;
    using Nfield.Capi.Client.Core.Utilities;
    using TordeRia.Logging;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Registered for dependency injection as the ISurveyTranslationsRepository implementation and
    /// excluded from code-coverage measurement.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [TordeRia.DependencyInjection.Binding(typeof(ISurveyTranslationsRepository))]
    public class SurveyTranslationsRepository : RepositoryBase, ISurveyTranslationsRepository
    {
        /// <summary>
        /// Executes each command: RetryNonQuery hands back the affected row count that the write
        /// methods log and test, and RetryReader returns the reader used by GetSurveyTranslations.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SurveyTranslationsRepository(Serilog.ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            // A null retry helper is rejected here, before any method can use it.
            TordeRia.Ensure.ArgumentNotNull(retry, "retry");

            this._retry = retry;
        }

        /// <summary>
        /// Deletes one row per supplied translation, matched on survey id, language name and
        /// translation name. A translation with no stored row deletes nothing and logs a count of
        /// 0, so duplicate entries are harmless because the second delete matches zero rows.
        /// </summary>
        public void DeleteTranslations(string surveyId, IEnumerable<SurveyTranslationModel> translations)
        {
            TordeRia.Ensure.ArgumentNotNull(translations, nameof(translations));

            // The connection and transaction are disposed together, so if any delete throws,
            // Commit is never reached and the disposed, uncommitted transaction rolls the batch
            // back.
            using (var con = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var trans = con.BeginTransaction())
            {
                foreach (var translation in translations)
                {
                    // Each item gets a fresh command, so the three named parameters are added once
                    // per command and don't pile up across iterations.
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = @"
                                DELETE FROM
                                    SurveyTranslations
                                WHERE
                                    SurveyId= @surveyId AND
                                    LanguageName = @languageName AND
                                    TranslationName = @translationName";

                        cmd.AddInputParameter("surveyId", surveyId, DbType.String);
                        cmd.AddInputParameter("languageName", translation.LanguageName, DbType.String);
                        cmd.AddInputParameter("translationName", translation.TranslationName, DbType.String);

                        int count = this._retry.RetryNonQuery(cmd);
                        Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("LanguageName", translation.LanguageName)
                            .WithCustomProperty("TranslationName", translation.TranslationName)
                            .WithCustomProperty("count", count).Debug("Translations deleted");
                    }
                }

                // Commits only after the whole sequence has been enumerated, so an empty
                // collection opens and commits an empty transaction.
                trans.Commit();
            }
        }

        /// <summary>
        /// Inserts one row for a translation that StoreData found missing. It takes the caller's
        /// open connection, so it runs inside StoreData's loop without opening a second connection.
        /// StoreData is the only caller.
        /// </summary>
        private void InsertData(IDbConnection connection, string surveyId, SurveyTranslationModel translation)
        {
            TordeRia.Ensure.ArgumentNotNull(translation, nameof(translation));

            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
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

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);
                cmd.AddInputParameter("languageName", translation.LanguageName, DbType.String);
                cmd.AddInputParameter("translationName", translation.TranslationName, DbType.String);
                cmd.AddInputParameter("translationText", translation.TranslationText, DbType.String);

                // The count is only logged here. An insert that affects no rows raises nothing
                // from this method.
                int count = this._retry.RetryNonQuery(cmd);
                Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("LanguageName", translation.LanguageName)
                    .WithCustomProperty("TranslationName", translation.TranslationName)
                    .WithCustomProperty("count", count).Debug("Translations inserted");
            }
        }

        /// <summary>
        /// Upserts each translation by updating the text of an existing row, or inserting the row
        /// if none exists. Example: with (en, Q1) already stored and input [(en, Q1, "Hi"), (nl,
        /// Q1, "Hoi")], the first update returns 1 and stops there, while the second returns 0 and
        /// falls through to InsertData. If the input holds the same key twice and no row exists
        /// yet, the first is inserted and the second then updates it, so the last text wins.
        /// </summary>
        public void StoreData(string surveyId, IEnumerable<SurveyTranslationModel> translations)
        {
            TordeRia.Ensure.ArgumentNotNull(translations, nameof(translations));

            // Assigned on every iteration from the update's row count before it is read, so it
            // never carries a value over from the previous translation.
            bool isUpdated;

            using (var con = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var trans = con.BeginTransaction())
            {
                foreach (var translation in translations)
                {
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = @"
                                UPDATE
                                    SurveyTranslations
                                SET
                                    TranslationText = @translationText
                                WHERE
                                    SurveyId = @surveyId AND
                                    LanguageName = @languageName AND
                                    TranslationName = @translationName";

                        cmd.AddInputParameter("surveyId", surveyId, DbType.String);
                        cmd.AddInputParameter("languageName", translation.LanguageName, DbType.String);
                        cmd.AddInputParameter("translationName", translation.TranslationName, DbType.String);
                        cmd.AddInputParameter("translationText", translation.TranslationText, DbType.String);

                        int count = this._retry.RetryNonQuery(cmd);
                        Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("LanguageName", translation.LanguageName)
                            .WithCustomProperty("TranslationName", translation.TranslationName)
                            .WithCustomProperty("count", count).Debug("Translations updated");

                        // A count above zero means the key already existed. Only a count of 0
                        // leads to an insert.
                        isUpdated = count > 0;
                    }

                    // The update command has been disposed by this point, and the insert creates
                    // its own command on the same connection.
                    if (!isUpdated)
                    {
                        InsertData(con, surveyId, translation);
                    }
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Returns every translation stored for the survey, in whatever order the database yields.
        /// An unknown survey gives an empty list, not null, while a null or empty id is rejected up
        /// front.
        /// </summary>
        public IEnumerable<SurveyTranslationModel> GetSurveyTranslations(string surveyId)
        {
            TordeRia.Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            List<SurveyTranslationModel> translations = new List<SurveyTranslationModel>();

            using (var con = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                        SELECT
                            LanguageName,
                            TranslationName,
                            TranslationText
                        FROM
                            SurveyTranslations
                        WHERE
                            SurveyId = @surveyId ";

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);

                // All rows are copied into the list before the reader and connection are disposed,
                // so the caller gets a materialized collection. Columns are read by position, in
                // the order of the SELECT list.
                using (var reader = this._retry.RetryReader(cmd))
                {
                    while (reader.Read())
                    {
                        SurveyTranslationModel translation = new SurveyTranslationModel
                        {
                            LanguageName = reader.GetString(0),
                            TranslationName = reader.GetString(1),
                            TranslationText = reader.GetString(2)
                        };

                        translations.Add(translation);
                    }
                }
            }

            return translations;
        }
    }
}

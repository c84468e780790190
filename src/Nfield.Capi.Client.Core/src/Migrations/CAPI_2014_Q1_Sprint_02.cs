/*
 * Rebuilds Paradata so that SurveyId, InterviewId and Type together form its primary key, dropping
 * the old Id column. The table is first renamed to Paradata_tmp, which RemoveDuplicates then works
 * on, so the rename must come first. RemoveDuplicates keeps only the row with the highest Id for
 * each key triple, since the new key would reject repeats during the copy. ParaData carries one
 * group's key from the read pass to the delete pass.
 */
using System;
using System.Collections.Generic;
using System.Data;

using TordeRia;

using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2014_Q1_Sprint_02
    {
        #region static methods

        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Paradata RENAME TO Paradata_tmp");

            RemoveDuplicates(db);

            // Id is not part of the new table; after the copy, rows are told apart only by the
            // three key columns.
            db.ExecSQL(@"CREATE TABLE
                                Paradata
                            (
                                SurveyId TEXT NOT NULL,
                                InterviewId TEXT NOT NULL,
                                Type TEXT NOT NULL,
                                Value TEXT NOT NULL,
                            PRIMARY KEY (
                                SurveyId,
                                InterviewId,
                                Type))");

            db.ExecSQL(@"
                INSERT INTO Paradata
                     ( SurveyId, InterviewId, Type, Value)
                SELECT SurveyId, InterviewId, Type, Value
                FROM Paradata_tmp");

            db.ExecSQL("DROP TABLE Paradata_tmp");
        }

        /// <summary>
        /// Example: three rows with Ids 4, 9 and 12 sharing one SurveyId, InterviewId and Type give
        /// count 3 and max 12. The delete then removes Ids 4 and 9 and keeps 12.
        /// </summary>
        private static void RemoveDuplicates(IDbConnection db)
        {
            var dupParaData = new Dictionary<int, ParaData>();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText =
                    "SELECT COUNT(Id), MAX(Id), SurveyId, InterviewId, Type FROM Paradata_tmp GROUP BY SurveyId, InterviewId, Type";
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var count = reader.GetInt32(0);
                    var maxId = reader.GetInt32(1);
                    var surveyId = reader.GetString(2);
                    var interviewId = reader.GetString(3);
                    var type = reader.GetString(4);
                    // Groups with a single row already fit the new key and are skipped.
                    if (count > 1)
                    {
                        dupParaData.Add(maxId, new ParaData { SurveyId = surveyId, InterviewId = interviewId, Type = type });
                    }
                }
            }

            foreach (var pair in dupParaData)
            {
                using (var deleteCmd = db.CreateCommand())
                {
                    // Using the kept Id as an exclusive upper bound removes every older row of the
                    // group in one statement, leaving only the newest.
                    deleteCmd.CommandText =
                        "DELETE FROM Paradata_tmp WHERE Id < @maxId AND SurveyId = @surveyId AND InterviewId = @interviewId AND Type = @type";
                    AddParameter(deleteCmd, "@maxId", pair.Key);
                    AddParameter(deleteCmd, "@surveyId", pair.Value.SurveyId);
                    AddParameter(deleteCmd, "@interviewId", pair.Value.InterviewId);
                    AddParameter(deleteCmd, "@type", pair.Value.Type);
                    deleteCmd.ExecuteNonQuery();
                }
            }
        }

        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }

        #endregion
    }

    /// <summary>
    /// Holds the key of one duplicate group between the read and delete passes of RemoveDuplicates.
    /// </summary>
    internal class ParaData
    {
        #region Public Properties & Constructors

        public string SurveyId { get; set; }

        #endregion

        public string InterviewId { get; set; }

        public string Type { get; set; }
    }
}

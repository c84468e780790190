/*
 * Rebuilds the Paradata table so that SurveyId, InterviewId and Type together form its primary
 * key. UpDomain renames the existing table to Paradata_tmp and, within each group of rows sharing
 * those three values, keeps only the row with the highest Id. It then creates the keyed table,
 * copies the four data columns across and drops the temporary table. Duplicates have to be removed
 * before the copy, or the INSERT would break the new primary key. The old Id column is not carried
 * over.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
	internal static class CAPI_2014_Q1_Sprint_02
	{
		public static void UpDomain(IDbConnection db)
		{
			// Remove duplicates (pre-existing bug) from Paradata table
			db.ExecSQL("ALTER TABLE Paradata RENAME TO Paradata_tmp");
			RemoveDuplicates(db);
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

			// Columns are listed explicitly because Paradata_tmp still has the Id column, which
			// the new table lacks.
			db.ExecSQL(@"
                INSERT INTO Paradata
                     ( SurveyId, InterviewId, Type, Value)
                SELECT SurveyId, InterviewId, Type, Value
                FROM Paradata_tmp");
			db.ExecSQL("DROP TABLE Paradata_tmp");
		}

		private static void RemoveDuplicates(IDbConnection db)
		{
			Dictionary<int, ParaData> removeIds = new Dictionary<int, ParaData>();

			using (IDbCommand command = db.CreateCommand())
			{
				// Example: three rows with Ids 4, 7 and 9 share one key, giving COUNT 3 and MAX 9;
				// the delete below then removes Ids 4 and 7.
				command.CommandText = "SELECT COUNT(Id), MAX(Id), SurveyId, InterviewId, Type FROM Paradata_tmp GROUP BY SurveyId, InterviewId, Type";
				IDataReader dataReader = command.ExecuteReader();
				while (dataReader.Read())
				{
					int count = dataReader.GetInt32(0);
					int maxId = dataReader.GetInt32(1);
					string surveyId = dataReader.GetString(2);
					string interviewId = dataReader.GetString(3);
					string type = dataReader.GetString(4);
					// Groups holding a single row need no cleanup and are skipped.
					if (count > 1)
					{
						removeIds.Add(maxId, new ParaData { SurveyId = surveyId, InterviewId = interviewId, Type = type });
					}
				}
			}

			foreach (var removeId in removeIds)
			{
				using (IDbCommand deleteCommand = db.CreateCommand())
				{
					// Id < @id keeps exactly the highest-Id row of the group and deletes the rest.
					deleteCommand.CommandText = "DELETE FROM Paradata_tmp WHERE Id < @id AND SurveyId = @surveyId AND InterviewId = @interviewId AND Type = @type";
					AddParameter(deleteCommand, "@id", removeId.Key);
					AddParameter(deleteCommand, "@surveyId", removeId.Value.SurveyId);
					AddParameter(deleteCommand, "@interviewId", removeId.Value.InterviewId);
					AddParameter(deleteCommand, "@type", removeId.Value.Type);
					deleteCommand.ExecuteNonQuery();
				}
			}
		}

		private static void AddParameter(IDbCommand command, string name, object value)
		{
			IDbDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = name;
			// ADO.NET needs DBNull.Value rather than null to send an SQL NULL.
			parameter.Value = value ?? (object)DBNull.Value;
			command.Parameters.Add(parameter);
		}
	}

	/// <summary>
	/// Holds the key values of one duplicate group, paired with that group's highest Id in
	/// RemoveDuplicates.
	/// </summary>
	internal class ParaData
	{
		public string SurveyId { get; set; }
		public string InterviewId { get; set; }
		public string Type { get; set; }
	}
}

/*
 * Stores and reads the sampling point rows of a survey in the SamplingPoints table of the current
 * domain database, opening a new connection for each call and running every command through the
 * injected retry helper. Each row maps column by column to a SamplingPoint. The Quota column holds
 * JSON text, which the JSON converter writes on insert and update and reads back into a
 * QuotaLevel. Deleting a sampling point also deletes the Contacts, Addresses and InterviewResults
 * rows with the same sampling point id and survey id, and the survey-wide delete repeats this for
 * each id found. A write count other than one is logged, never thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;
using TordeRia;
using TordeRia.Json;
using TordeRia.Logging;
using Serilog;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// The Binding attribute names ISamplingPointsRepository as the interface this class is bound
    /// to for TordeRia dependency injection.
    /// </summary>
    [TordeRia.DependencyInjection.BindingAttribute(typeof(ISamplingPointsRepository))]
    public class SamplingPointsRepository : RepositoryBase, ISamplingPointsRepository
    {
        /// <summary>
        /// Turns QuotaLevel objects into the JSON text kept in the Quota column, and turns that
        /// text back into objects when rows are read.
        /// </summary>
        private readonly IJsonConverter _jsonConverter;
        /// <summary>
        /// Every reader and non-query execution in this class goes through this helper rather than
        /// through the command's own Execute methods.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        /// <summary>
        /// The logger and the database registry are passed to RepositoryBase, which exposes the
        /// DatabaseRegistry used by every method here. The other two dependencies are checked and
        /// stored in this class.
        /// </summary>
        public SamplingPointsRepository(
            ILogger logger,
            IDatabaseRegistry databaseRegistry,
            IJsonConverter jsonConverter,
            ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            // The guards run before any field is set, so a missing dependency fails when the
            // object is built rather than at the first query.
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(retry, "retry");

            _jsonConverter = jsonConverter;
            _retry = retry;
        }

        /// <summary>
        /// Returns every row whose SurveyId equals surveyId. When nothing matches, the result is an
        /// empty list, not null. The order of the SELECT list fixes the ordinals 0 to 13 used in
        /// the mapping below. A column added or moved in this SQL must be matched there, and in
        /// FindSamplingPoint, which reads the same layout.
        /// </summary>
        public IEnumerable<SamplingPoint> GetSamplingPoints(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            var samplingPoints = new List<SamplingPoint>();

            // The connection, command and reader are disposed by their using blocks, but only
            // after the list is filled, so the caller gets a complete in-memory result.
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        SELECT
                            SamplingPointId,
                            SurveyId,
                            Name,
                            Description,
                            FieldworkOfficeId,
                            FieldworkOfficeName,
                            InterviewerId,
                            Quota,
                            ImageFileName,
                            SuccessfulCount,
                            UnsuccessfulCount,
                            TestInterviews,
                            DroppedOutInterviews,
                            AssignedInterviewerCount
                        FROM
                            SamplingPoints
                        WHERE
                            SurveyId = @surveyId ";

                    // This parameter is built through RepositoryUtils.CreateParameter with an
                    // explicit input direction, while the other methods use the AddInputParameter
                    // extension.
                    command.Parameters.Add(
                        RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));

                    using (var dataReader = _retry.RetryReader(command))
                    {
                        while (dataReader.Read())
                        {
                            // Id, survey id and name are read with GetString. The other text
                            // columns use GetStringColumn with null as the fallback argument. The
                            // ImageFileName column fills the ImageName property, the Quota JSON is
                            // deserialized once per row, and the five count columns are read with
                            // GetInt32.
                            samplingPoints.Add(new SamplingPoint
                            {
                                SamplingPointId = dataReader.GetString(0),
                                SurveyId = dataReader.GetString(1),
                                Name = dataReader.GetString(2),
                                Description = dataReader.GetStringColumn(3, null),
                                FieldworkOfficeId = dataReader.GetStringColumn(4, null),
                                FieldworkOfficeName = dataReader.GetStringColumn(5, null),
                                InterviewerId = dataReader.GetStringColumn(6, null),
                                Quota = _jsonConverter.DeserializeObject<QuotaLevel>(dataReader.GetStringColumn(7, null)),
                                ImageName = dataReader.GetStringColumn(8, null),
                                SuccessfulCount = dataReader.GetInt32(9),
                                UnsuccessfulCount = dataReader.GetInt32(10),
                                TestInterviews = dataReader.GetInt32(11),
                                DroppedOutInterviews = dataReader.GetInt32(12),
                                AssignedInterviewerCount = dataReader.GetInt32(13)
                            });
                        }
                    }
                }
            }

            return samplingPoints;
        }

        /// <summary>
        /// Inserts one new row built from every property of samplingPoint, including both ids. The
        /// method does not look for an existing row first, so the table itself decides what happens
        /// when a SamplingPointId and SurveyId pair is repeated.
        /// </summary>
        public void StoreSamplingPoint(SamplingPoint samplingPoint)
        {
            Ensure.ArgumentNotNull(samplingPoint, "samplingPoint");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        INSERT INTO
                            SamplingPoints
                        (
                            SamplingPointId,
                            SurveyId,
                            Name,
                            Description,
                            FieldworkOfficeId,
                            FieldworkOfficeName,
                            InterviewerId,
                            Quota,
                            ImageFileName,
                            SuccessfulCount,
                            UnsuccessfulCount,
                            TestInterviews,
                            DroppedOutInterviews,
                            AssignedInterviewerCount)
                        VALUES (
                            @samplingPointId,
                            @surveyId,
                            @name,
                            @description,
                            @fieldworkOfficeId,
                            @fieldworkOfficeName,
                            @interviewerId,
                            @quota,
                            @imageFileName,
                            @successfulCount,
                            @unsuccessfulCount,
                            @testInterviews,
                            @droppedOutInterviews,
                            @assignedInterviewerCount)";

                    // The parameters are added in a different order from the column list. Each one
                    // carries the name of its @placeholder in the SQL.
                    command.AddInputParameter("surveyId", samplingPoint.SurveyId, DbType.String);
                    command.AddInputParameter("name", samplingPoint.Name, DbType.String);
                    command.AddInputParameter("description", samplingPoint.Description, DbType.String);
                    command.AddInputParameter("fieldworkOfficeId", samplingPoint.FieldworkOfficeId, DbType.String);
                    command.AddInputParameter("fieldworkOfficeName", samplingPoint.FieldworkOfficeName, DbType.String);
                    command.AddInputParameter("interviewerId", samplingPoint.InterviewerId, DbType.String);
                    // Quota is stored as JSON text. Insert and update both pass true to
                    // SerializeObject, and reads deserialize the text into a QuotaLevel.
                    command.AddInputParameter("quota", _jsonConverter.SerializeObject(samplingPoint.Quota, true), DbType.String);
                    command.AddInputParameter("imageFileName", samplingPoint.ImageName, DbType.String);
                    command.AddInputParameter("samplingPointId", samplingPoint.SamplingPointId, DbType.String);
                    command.AddInputParameter("successfulCount", samplingPoint.SuccessfulCount, DbType.Int32);
                    command.AddInputParameter("unsuccessfulCount", samplingPoint.UnsuccessfulCount, DbType.Int32);
                    command.AddInputParameter("testInterviews", samplingPoint.TestInterviews, DbType.Int32);
                    command.AddInputParameter("droppedOutInterviews", samplingPoint.DroppedOutInterviews, DbType.Int32);
                    command.AddInputParameter("assignedInterviewerCount", samplingPoint.AssignedInterviewerCount, DbType.Int32);

                    // recordsInserted is the affected-row count returned by the retry helper. One
                    // is the only value treated as normal.
                    var recordsInserted = _retry.RetryNonQuery(command);

                    Log
                        .WithCustomProperty("SurveyId", samplingPoint.SurveyId)
                        .WithCustomProperty("SamplingPointId", samplingPoint.SamplingPointId)
                        .WithCustomProperty("Count", recordsInserted)
                        .Debug("Sampling points inserted");

                    // Any other count, zero for example, is only logged as an error. The method
                    // still returns normally, so the caller gets no signal.
                    if (recordsInserted != 1)
                    {
                        Log
                            .WithCustomProperty("SurveyId", samplingPoint.SurveyId)
                            .WithCustomProperty("SamplingPointId", samplingPoint.SamplingPointId)
                            .WithCustomProperty("Count", recordsInserted)
                            .Error("Unexpected number of sampling points inserted");
                    }
                }
            }
        }

        /// <summary>
        /// Removes a sampling point and its related rows with four separate statements on one open
        /// connection, in this order: Contacts, Addresses, the SamplingPoints row, then
        /// InterviewResults. Each statement matches both samplingPointId and surveyId, and each is
        /// executed and logged before the next is built, so if one throws, the statements before it
        /// have already run. Zero matching rows in any table is not an error; the count is simply
        /// logged.
        /// </summary>
        public void DeleteSamplingPoint(string samplingPointId, string surveyId)
        {
            // Both ids must be non-empty. Note that this method takes the sampling point id first,
            // while FindSamplingPoint takes the survey id first.
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        DELETE FROM
                            Contacts
                        WHERE
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";
                    command.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
                    command.AddInputParameter("surveyId", surveyId, DbType.String);

                    var recordsDeleted = _retry.RetryNonQuery(command);

                    Log
                        .WithCustomProperty("SurveyId", surveyId)
                        .WithCustomProperty("SamplingPointId", samplingPointId)
                        .WithCustomProperty("Count", recordsDeleted)
                        .Debug("Contacts deleted");
                }

                // The Addresses columns are qualified with the table name here. The filter is the
                // same pair of ids used by the other three deletes.
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        DELETE FROM
                            Addresses
                        WHERE
                            Addresses.SamplingPointId = @samplingPointId AND
                            Addresses.SurveyId = @surveyId";
                    command.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
                    command.AddInputParameter("surveyId", surveyId, DbType.String);

                    var recordsDeleted = _retry.RetryNonQuery(command);

                    Log
                        .WithCustomProperty("SurveyId", surveyId)
                        .WithCustomProperty("SamplingPointId", samplingPointId)
                        .WithCustomProperty("Count", recordsDeleted)
                        .Debug("Addresses deleted");
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        DELETE FROM
                            SamplingPoints
                        WHERE
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";
                    command.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
                    command.AddInputParameter("surveyId", surveyId, DbType.String);

                    var recordsDeleted = _retry.RetryNonQuery(command);

                    Log
                        .WithCustomProperty("SurveyId", surveyId)
                        .WithCustomProperty("SamplingPointId", samplingPointId)
                        .WithCustomProperty("Count", recordsDeleted)
                        .Debug("Sampling points deleted");
                }

                // InterviewResults is cleared after the SamplingPoints row is already gone. Its
                // filter uses only the parameters, not that row, so this order does not change
                // which rows are deleted.
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        DELETE FROM
                            InterviewResults
                        WHERE
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";
                    command.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
                    command.AddInputParameter("surveyId", surveyId, DbType.String);

                    var recordsDeleted = _retry.RetryNonQuery(command);
                    Log
                        .WithCustomProperty("SurveyId", surveyId)
                        .WithCustomProperty("SamplingPointId", samplingPointId)
                        .WithCustomProperty("Count", recordsDeleted)
                        .Debug("Interview results deleted", recordsDeleted);
                }
            }
        }

        /// <summary>
        /// Deletes every sampling point of a survey by first collecting their ids and then calling
        /// DeleteSamplingPoint for each one, so the related Contacts, Addresses and
        /// InterviewResults rows are deleted too. Only ids present in SamplingPoints are visited. A
        /// survey with no sampling points does nothing. Each delete opens its own connection, so a
        /// failure partway through leaves the earlier sampling points already deleted.
        /// </summary>
        public void DeleteSamplingPointsForSurvey(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            // The ids are read into a list, and the reading connection is closed, before any
            // delete starts. The deletes therefore never run while the query on SamplingPoints is
            // still open.
            var samplingPointIds = GetSamplingPointIds(surveyId);
            foreach (var samplingPointId in samplingPointIds)
            {
                DeleteSamplingPoint(samplingPointId, surveyId);
            }
        }

        /// <summary>
        /// Reads the SamplingPointId column of each row for the survey, by column name rather than
        /// by ordinal. The result is empty when no row matches.
        /// </summary>
        private IEnumerable<string> GetSamplingPointIds(string surveyId)
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        SELECT
                            SamplingPointId
                        FROM
                            SamplingPoints
                        WHERE
                            SurveyId = @surveyId";

                    command.AddInputParameter("surveyId", surveyId, DbType.String);

                    var dataReader = _retry.RetryReader(command);

                    // The list is filled completely before returning, because the connection is
                    // disposed as the method exits.
                    var samplingPointIds = new List<string>();

                    while (dataReader.Read())
                    {
                        samplingPointIds.Add(dataReader.GetString("SamplingPointId"));
                    }

                    return samplingPointIds;
                }
            }
        }

        /// <summary>
        /// Looks up one sampling point by surveyId and samplingPointId, using the same column list
        /// and ordinal mapping as GetSamplingPoints. Only the first row read is returned. A null
        /// result means no row matched, so callers must check for it.
        /// </summary>
        public SamplingPoint FindSamplingPoint(string surveyId, string samplingPointId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        SELECT
                            SamplingPointId,
                            SurveyId,
                            Name,
                            Description,
                            FieldworkOfficeId,
                            FieldworkOfficeName,
                            InterviewerId,
                            Quota,
                            ImageFileName,
                            SuccessfulCount,
                            UnsuccessfulCount,
                            TestInterviews,
                            DroppedOutInterviews,
                            AssignedInterviewerCount
                        FROM
                            SamplingPoints
                        WHERE
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";
                    command.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
                    command.AddInputParameter("surveyId", surveyId, DbType.String);

                    using (var dataReader = _retry.RetryReader(command))
                    {
                        if (dataReader.Read())
                        {
                            return new SamplingPoint
                            {
                                SamplingPointId = dataReader.GetString(0),
                                SurveyId = dataReader.GetString(1),
                                Name = dataReader.GetString(2),
                                Description = dataReader.GetStringColumn(3, null),
                                FieldworkOfficeId = dataReader.GetStringColumn(4, null),
                                FieldworkOfficeName = dataReader.GetStringColumn(5, null),
                                InterviewerId = dataReader.GetStringColumn(6, null),
                                Quota = _jsonConverter.DeserializeObject<QuotaLevel>(dataReader.GetStringColumn(7, null)),
                                ImageName = dataReader.GetStringColumn(8, null),
                                SuccessfulCount = dataReader.GetInt32(9),
                                UnsuccessfulCount = dataReader.GetInt32(10),
                                TestInterviews = dataReader.GetInt32(11),
                                DroppedOutInterviews = dataReader.GetInt32(12),
                                AssignedInterviewerCount = dataReader.GetInt32(13)
                            };
                        }
                        // Reached when the first call to Read returns false, that is, when no row
                        // exists for this pair of ids.
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns only the ImageFileName of one sampling point, so the Quota JSON parse done by
        /// FindSamplingPoint is not needed. The result is null when no row matches. When a row is
        /// found, the result is what GetStringColumn returns with null as its fallback argument.
        /// </summary>
        public string FindSamplingPointImage(string surveyId, string samplingPointId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");

            // This stays null unless a row is read.
            string image = null;

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        SELECT
                            ImageFileName
                        FROM
                            SamplingPoints
                        WHERE
                            SamplingPointId = @samplingPointId AND
                        SurveyId = @surveyId";

                    command.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
                    command.AddInputParameter("surveyId", surveyId, DbType.String);

                    using (var dataReader = _retry.RetryReader(command))
                    {
                        if (dataReader.Read())
                        {
                            image = dataReader.GetStringColumn(0, null);
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Overwrites every column except the two ids, in the row matched by
        /// samplingPoint.SamplingPointId and SurveyId. It never inserts: when no row matches, zero
        /// rows change and only an error is logged. StoreSamplingPoint is the path for new rows.
        /// </summary>
        public void UpdateSamplingPoint(SamplingPoint samplingPoint)
        {
            Ensure.ArgumentNotNull(samplingPoint, "samplingPoint");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
                        UPDATE
                            SamplingPoints
                        SET
                            Name = @name,
                            Description = @description,
                            FieldworkOfficeId = @fieldworkOfficeId,
                            FieldworkOfficeName = @fieldworkOfficeName,
                            InterviewerId = @interviewerId,
                            Quota = @quota,
                            ImageFileName = @imageFileName,
                            SuccessfulCount = @successfulCount,
                            UnsuccessfulCount = @unsuccessfulCount,
                            TestInterviews = @testInterviews,
                            DroppedOutInterviews = @droppedOutInterviews,
                            AssignedInterviewerCount = @assignedInterviewerCount
                          WHERE
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";

                    command.AddInputParameter("name", samplingPoint.Name, DbType.String);
                    command.AddInputParameter("description", samplingPoint.Description, DbType.String);
                    command.AddInputParameter("fieldworkOfficeId", samplingPoint.FieldworkOfficeId, DbType.String);
                    command.AddInputParameter("fieldworkOfficeName", samplingPoint.FieldworkOfficeName, DbType.String);
                    command.AddInputParameter("interviewerId", samplingPoint.InterviewerId, DbType.String);
                    command.AddInputParameter("quota", _jsonConverter.SerializeObject(samplingPoint.Quota, true), DbType.String);
                    command.AddInputParameter("imageFileName", samplingPoint.ImageName, DbType.String);
                    command.AddInputParameter("successfulCount", samplingPoint.SuccessfulCount, DbType.Int32);
                    command.AddInputParameter("unsuccessfulCount", samplingPoint.UnsuccessfulCount, DbType.Int32);
                    command.AddInputParameter("testInterviews", samplingPoint.TestInterviews, DbType.Int32);
                    command.AddInputParameter("droppedOutInterviews", samplingPoint.DroppedOutInterviews, DbType.Int32);
                    command.AddInputParameter("assignedInterviewerCount", samplingPoint.AssignedInterviewerCount, DbType.Int32);
                    // The ids are bound last. They only select the row in the WHERE clause and are
                    // never changed by this statement.
                    command.AddInputParameter("samplingPointId", samplingPoint.SamplingPointId, DbType.String);
                    command.AddInputParameter("surveyId", samplingPoint.SurveyId, DbType.String);

                    var recordsUpdated = _retry.RetryNonQuery(command);

                    Log
                        .WithCustomProperty("SurveyId", samplingPoint.SurveyId)
                        .WithCustomProperty("SamplingPointId", samplingPoint.SamplingPointId)
                        .WithCustomProperty("Count", recordsUpdated)
                        .Debug("Sampling points updated");

                    // A count of zero means no such row exists. A count above one means the id
                    // pair is not unique in the table. Both cases are logged, and the method still
                    // returns normally.
                    if (recordsUpdated != 1)
                    {
                        Log
                            .WithCustomProperty("SurveyId", samplingPoint.SurveyId)
                            .WithCustomProperty("SamplingPointId", samplingPoint.SamplingPointId)
                            .WithCustomProperty("Count", recordsUpdated)
                            .Error("Unexpected number of sampling points updated");
                    }
                }
            }
        }
    }
}

/*
 * Reads and writes address rows and their appointment fields in the current domain database, and
 * turns them into address and appointment view models. Each database method opens its own
 * connection from DatabaseRegistry.CurrentDomainDatabase and runs one parameterized SQL statement
 * through the retry helper. Most of them dispose the connection before returning. GetAddresses and
 * AllAppointments are lazy iterators, so their connection stays open while the caller enumerates.
 * The view-model queries pick each address's latest contact with a self anti-join on Contacts, and
 * a caller-supplied callback then decides whether interviewing at an address counts as resumed.
 * SampleData is stored as JSON text, serialized on insert and update and deserialized on read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Logging;
using TordeRia.Nfield;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// Class that wraps address methods.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Binding(typeof(IAddressesRepository))]
    public class AddressesRepository : RepositoryBase, IAddressesRepository
    {
        /// <summary>
        /// Every query and non-query in the class runs through this helper's RetryReader or
        /// RetryNonQuery rather than executing the command directly.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;
        /// <summary>
        /// Turns the SampleData collection into the JSON text stored in the SampleData column, and
        /// back again when reading.
        /// </summary>
        private readonly IJsonConverter _jsonConverter;

        /// <summary>
        /// The logger and database registry go to RepositoryBase; only the two dependencies this
        /// class keeps itself are checked here.
        /// </summary>
        public AddressesRepository(ILogger logger, IDatabaseRegistry databaseRegistry, IJsonConverter jsonConverter, ICapiRepositoryRetry retry) :
            base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));
            Ensure.ArgumentNotNull(retry, nameof(retry));

            _jsonConverter = jsonConverter;
            _retry = retry;
        }

        /// <summary>
        /// Get the addresses for a sampling point.
        /// </summary>
        /// <param name="surveyId">The survey id</param>
        /// <param name="samplingPointId">The sampling point id.</param>
        /// <param name="canBeResumed">A function that returns whether an interview that existed at sync start can be resumed.</param>
        /// <returns>An enumeration of addresses.</returns>
        public IEnumerable<AddressViewModel> GetAddressesForSamplingPoint(string surveyId, string samplingPointId, Func<string, string, string, bool> canBeResumed)
        {
            // All three arguments are required, so a missing callback fails here instead of
            // partway through building the models.
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, nameof(samplingPointId));
            Ensure.ArgumentNotNull(canBeResumed, nameof(canBeResumed));

            // Results are gathered into a list rather than yielded, so the whole result set is
            // read and the connection closed before any callback runs.
            var enumerable = new List<AddressViewModel>();

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The c2 join is an anti-join that keeps only each address's latest contact.
                    // Suppose an address has contacts at t1 with code 10 and at t2 with code 20.
                    // The t1 row finds the later t2 row as c2 and is dropped by "c2.AddressId IS
                    // NULL", while the t2 row finds no later contact and is kept, so the last code
                    // is 20. An address with no contacts keeps one row whose contact columns are
                    // null. A survey-specific description wins over the generic one through
                    // coalesce, and the newest added address comes first.
                    command.CommandText = @"
                        SELECT
                            a.AddressId, 
                            a.SamplingPointId, 
                            a.SurveyId, 
                            a.Details, 
                            a.AppointmentDate,
                            a.AppointmentEndDate,
                            c1.IsFinal, 
                            c1.ResponseCode, 
                            coalesce(src.Description,rc.Description) AS Description
                        FROM
                            Addresses AS a
                        LEFT OUTER JOIN
                            Contacts AS c1
                        ON
                            c1.AddressId = a.AddressId AND
                            c1.SamplingPointId = a.SamplingPointId AND
                            c1.SurveyId = a.SurveyId
                        LEFT OUTER JOIN
                            Contacts AS c2
                        ON
                            c2.AddressId = c1.AddressId AND
                            c2.SamplingPointId = c1.SamplingPointId AND
                            c2.SurveyId = c1.SurveyId AND
                            c2.StartContactDate > c1.StartContactDate
                        LEFT OUTER JOIN
                            ResponseCodes AS rc
                        ON
                            rc.ResponseCode = c1.ResponseCode
                        LEFT OUTER JOIN
                            SurveyResponseCodes AS src
                        ON
                            src.ResponseCode = c1.ResponseCode AND
                            src.SurveyId = @surveyId
                        WHERE
                            c2.AddressId IS NULL AND
                            a.SurveyId = @surveyId AND
                            a.SamplingPointId = @samplingPointId
                        ORDER BY
                            a.AddedDate DESC";

                    // The same surveyId value feeds both the address filter and the
                    // SurveyResponseCodes join.
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);

                    // Rows are mapped while the reader is open; the mapping reads columns by name
                    // and ordinal, so it depends on the aliases selected above.
                    using (var reader = this._retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            enumerable.Add(CreateAddressViewModelFromReader(reader));
                        }
                    }
                }
            }

            // Runs after the connection is disposed, so the callback can itself use the database
            // without overlapping this query.
            foreach (var model in enumerable)
            {
                // The && short-circuits: the callback is only asked about addresses whose last
                // contact is not final (or that have no contact), and any other address is never
                // marked resumed.
                model.IsInterviewingResumed = model.IsInterviewingAllowed && canBeResumed(model.AddressId, model.SamplingPointId, model.SurveyId);
            }

            return enumerable;
        }

        /// <summary>
        /// Gets the addresses.
        /// </summary>
        /// <param name="surveyId">The survey id.</param>
        /// <param name="samplingPointId">The sampling point id.</param>
        /// <returns>The addresses.</returns>
        public IEnumerable<Address> GetAddresses(string surveyId, string samplingPointId)
        {
            // Hands back an unexecuted iterator with no argument checks. The query runs on the
            // first MoveNext and runs again on each new enumeration, and the connection stays open
            // until enumeration finishes or the enumerator is disposed.
            return ReadAddresses(surveyId, samplingPointId);
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <param name="addressId">The address id.</param>
        /// <param name="samplingPointId">The sampling point id.</param>
        /// <param name="surveyId">The survey id.</param>
        /// <returns>The address.</returns>
        public Address GetAddress(string addressId, string samplingPointId, string surveyId)
        {
            // The three ids together form the key used in the WHERE clause, so all of them are
            // required.
            Ensure.ArgumentNotNullOrEmptyString(addressId, nameof(addressId));
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, nameof(samplingPointId));
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        SELECT
                            AddressId,
                            SurveyId,
                            SamplingPointId,
                            Details,
                            AddedDate,
                            AppointmentDate,
                            LocalAppointmentDate,
                            AppointmentEndDate,
                            LocalAppointmentEndDate,
                            LastContactDate,
                            SampleData
                        FROM
                            Addresses
                        WHERE
                            AddressId = @addressId AND
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";

                    RepositoryUtils.AddInputParameter(command, "addressId", addressId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);

                    // Only the first row is mapped. If no row matches the key, the method falls
                    // through to return null.
                    using (var reader = this._retry.RetryReader(command))
                    {
                        if (reader.Read())
                        {
                            return this.CreateAddressFromReader(reader);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Store an address.
        /// </summary>
        /// <param name="address">The address to store.</param>
        public void StoreAddress(Address address)
        {
            // Only the object itself is checked here; its key and field values go to the database
            // as they are.
            Ensure.ArgumentNotNull(address, nameof(address));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                // A null id gets a fresh GUID string, and it is written back onto the caller's
                // object so the caller learns the key. An empty string is kept as it is. Because
                // this runs after the connection opens, a failed open leaves the id untouched, but
                // a failed insert leaves the new id in place.
                address.AddressId = address.AddressId ?? Guid.NewGuid().ToString();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        INSERT INTO
                            Addresses
                        (
                            SamplingPointId,
                            SurveyId,
                            AddressId,
                            AddedDate,
                            Details,
                            LastContactDate,
                            AppointmentDate,
                            LocalAppointmentDate,
                            AppointmentEndDate,
                            LocalAppointmentEndDate,
                            SampleData)
                        VALUES (
                            @samplingPointId,
                            @surveyId,
                            @addressId,
                            @addedDate,
                            @details,
                            @lastContactDate,
                            @appointmentDate,
                            @localAppointmentDate,
                            @appointmentEndDate,
                            @localAppointmentEndDate,
                            @sampleData)";

                    // Every column of the row is written, including AddedDate and LastContactDate,
                    // which UpdateAddress never changes afterwards.
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", address.SamplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "surveyId", address.SurveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "addressId", address.AddressId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "addedDate", address.AddedDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "details", address.Details, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "lastContactDate", address.LastContactDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "appointmentDate", address.AppointmentDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localAppointmentDate", address.LocalAppointmentDate, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "appointmentEndDate", address.AppointmentEndDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localAppointmentEndDate", address.LocalAppointmentEndDate, DbType.String);
                    // SampleData is stored as JSON text and read back by CreateAddressFromReader
                    // and GetAddressSampleData.
                    RepositoryUtils.AddInputParameter(command, "sampleData", _jsonConverter.SerializeObject(address.SampleData, true), DbType.String);

                    // The affected row count is only logged. Nothing here checks that exactly one
                    // row was inserted.
                    var count = this._retry.RetryNonQuery(command);
                    Log
                        .WithCustomProperty("SurveyId", address.SurveyId)
                        .WithCustomProperty("SamplingPointId", address.SamplingPointId)
                        .WithCustomProperty("AddressId", address.AddressId)
                        .WithCustomProperty("count", count)
                        .Debug("Addresses inserted");
                }
            }
        }

        /// <summary>
        /// Find an address.
        /// </summary>
        /// <param name="addressId">The address id.</param>
        /// <param name="samplingPointId">The sampling point id.</param>
        /// <param name="surveyId">The survey id.</param>
        /// <param name="canBeResumed">A function that returns whether an interview that existed at sync start can be resumed.</param>
        public AddressViewModel FindAddress(string addressId, string samplingPointId, string surveyId, Func<string,string,string,bool> canBeResumed)
        {
            // All three key parts and the callback are required.
            Ensure.ArgumentNotNullOrEmptyString(addressId, nameof(addressId));
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, nameof(samplingPointId));
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));
            Ensure.ArgumentNotNull(canBeResumed, nameof(canBeResumed));

            // Stays null when no row matches, and then the callback is never called.
            AddressViewModel address = null;

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // Uses the same latest-contact anti-join as GetAddressesForSamplingPoint, but
                    // the description comes only from ResponseCodes, with no survey-specific
                    // override.
                    command.CommandText = @"
                        SELECT
                            a.AddressId,
                            a.SamplingPointId, 
                            a.SurveyId, 
                            a.Details,
                            a.AppointmentDate,
                            a.AppointmentEndDate,
                            c1.IsFinal,
                            c1.ResponseCode,
                            rc.Description
                        FROM
                            Addresses AS a
                        LEFT OUTER JOIN
                            Contacts AS c1
                        ON
                            c1.AddressId = a.AddressId AND
                            c1.SamplingPointId = a.SamplingPointId AND
                            c1.SurveyId = a.SurveyId
                        LEFT OUTER JOIN
                            Contacts AS c2
                        ON
                            c2.AddressId = c1.AddressId AND
                            c2.SamplingPointId = c1.SamplingPointId AND
                            c2.SurveyId = c1.SurveyId AND
                            c2.StartContactDate > c1.StartContactDate
                        LEFT OUTER JOIN
                            ResponseCodes AS rc
                        ON
                            rc.ResponseCode = c1.ResponseCode 
                        LEFT OUTER JOIN
                            InterviewResults AS ir
                        ON
                            c1.AddressId = ir.AddressId AND
                            c1.SamplingPointId = ir.SamplingPointId AND
                            c1.SurveyId = ir.SurveyId
                        WHERE
                            c2.AddressId IS NULL AND
                            a.AddressId = @addressId AND
                            a.SurveyId = @surveyId AND
                            a.SamplingPointId = @samplingPointId";

                    RepositoryUtils.AddInputParameter(command, "addressId", addressId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);

                    using (var reader = this._retry.RetryReader(command))
                    {
                        // Only the first row is read, so at most one view model comes back even if
                        // the joins yield more than one row.
                        if (reader.Read())
                        {
                            address = CreateAddressViewModelFromReader(reader);
                        }
                    }
                }
            }

            // The resumed flag is worked out after the connection is disposed, following the same
            // rule as the list version.
            if (address != null)
            {
                address.IsInterviewingResumed = address.IsInterviewingAllowed && canBeResumed(address.AddressId, address.SamplingPointId, address.SurveyId);
            }
            
            return address;
        }

        /// <summary>
        /// Shared by both view-model queries and reads columns by name, so any query passed in must
        /// select AddressId, SamplingPointId, SurveyId, Details, AppointmentDate,
        /// AppointmentEndDate, IsFinal, ResponseCode and Description.
        /// </summary>
        private static AddressViewModel CreateAddressViewModelFromReader(IDataReader reader)
        {
            // Holds the negation of the contact's IsFinal, with false as the fallback, and it
            // becomes IsInterviewingAllowed. For example, a latest contact with IsFinal 1 gives
            // false, so interviewing is not allowed. An address with no contact reads the fallback
            // false and is allowed.
            var isFinal = !reader.GetBooleanColumn("IsFinal", false);

            // The three key columns are read with plain GetString and no null fallback, since they
            // come from the Addresses row itself rather than the outer-joined tables.
            var addressId = reader.GetString(reader.GetOrdinal("AddressId"));
            var samplingPointId = reader.GetString(reader.GetOrdinal("SamplingPointId"));
            var surveyId = reader.GetString(reader.GetOrdinal("SurveyId"));

            // Details falls back to an empty string, while ResponseCode and Description stay null
            // when the address has no contact.
            return new AddressViewModel
            {
                AddressId = addressId,
                SamplingPointId = samplingPointId,
                SurveyId = surveyId,
                Details = reader.GetStringColumn(reader.GetOrdinal("Details"), string.Empty),
                AppointmentDate = reader.GetNullableDateTimeColumn("AppointmentDate"),
                AppointmentEndDate = reader.GetNullableDateTimeColumn("AppointmentEndDate"),
                LastResponseCode = reader.GetNullableInt32Column(reader.GetOrdinal("ResponseCode")),
                LastResponseCodeDescription = reader.GetStringColumn(reader.GetOrdinal("Description"), null),
                IsInterviewingAllowed = isFinal,
            };
        }

        /// <summary>
        /// Update the last contact date for an address.
        /// </summary>
        /// <param name="addressId">The id identifying the address.</param>
        /// <param name="samplingPointId">The id identifying the sampling point of the address.</param>
        /// <param name="surveyId">The id identifying the survey of the address.</param>
        /// <param name="lastContactDate">The last contact date of the address.</param>
        public void UpdateLastContactDate(string addressId, string samplingPointId, string surveyId, DateTime lastContactDate)
        {
            // Only LastContactDate is changed; the three ids pick the row.
            Ensure.ArgumentNotNullOrEmptyString(addressId, nameof(addressId));
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, nameof(samplingPointId));
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        UPDATE
                            Addresses 
                        SET
                            LastContactDate = @lastContactDate
                        WHERE
                            addressId = @addressId AND
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";
                    RepositoryUtils.AddInputParameter(command, "addressId", addressId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "lastContactDate", lastContactDate, DbType.DateTime);
                    // The affected row count is only logged. An unknown key updates zero rows with
                    // no error raised.
                    int count = this._retry.RetryNonQuery(command);
                    Log
                        .WithCustomProperty("surveyId", surveyId)
                        .WithCustomProperty("samplingPointId", samplingPointId)
                        .WithCustomProperty("addressId", addressId)
                        .WithCustomProperty("count", count)
                        .Debug("Addresses last contact date is updated");
                }
            }
        }

        /// <summary>
        /// Update an address.
        /// </summary>
        /// <param name="address">The address to store.</param>
        public void UpdateAddress(Address address)
        {
            // The key fields are not checked; a null or unmatched key simply updates nothing.
            Ensure.ArgumentNotNull(address, nameof(address));
            
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {               
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // AddedDate and LastContactDate are left out of the SET list, so this update
                    // keeps their stored values; LastContactDate has its own method.
                    command.CommandText = @"
                        UPDATE
                            Addresses
                        SET
                            Details = @details,
                            AppointmentDate = @appointmentDate,
                            LocalAppointmentDate = @localAppointmentDate,
                            AppointmentEndDate = @appointmentEndDate,
                            LocalAppointmentEndDate = @localAppointmentEndDate,
                            SampleData = @sampleData
                        WHERE
                            AddressId = @addressId AND
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";

                    RepositoryUtils.AddInputParameter(command, "addressId", address.AddressId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", address.SamplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "surveyId", address.SurveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "details", address.Details, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "appointmentDate", address.AppointmentDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localAppointmentDate", address.LocalAppointmentDate, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "appointmentEndDate", address.AppointmentEndDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localAppointmentEndDate", address.LocalAppointmentEndDate, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "sampleData", _jsonConverter.SerializeObject(address.SampleData, true), DbType.String);

                    // The count is logged at debug level first, and then checked below.
                    var count = this._retry.RetryNonQuery(command);
                    Log
                        .WithCustomProperty("SurveyId", address.SurveyId)
                        .WithCustomProperty("SamplingPointId", address.SamplingPointId)
                        .WithCustomProperty("AddressId", address.AddressId)
                        .WithCustomProperty("count", count)
                        .Debug("Addresses updated");

                    // Zero or several affected rows are only logged as an error; the method still
                    // returns normally, so callers get no signal that the update missed.
                    if (count != 1)
                    {
                        Log
                            .WithCustomProperty("SurveyId", address.SurveyId)
                            .WithCustomProperty("SamplingPointId", address.SamplingPointId)
                            .WithCustomProperty("AddressId", address.AddressId)
                            .WithCustomProperty("count", count)
                            .Error("Unexpected number of address updates");
                    }
                }
            }
        }

        /// <summary>
        /// Gets appointment details.
        /// </summary>
        /// <param name="addressId">The address id</param>
        /// <param name="samplingPointId">The sampling point id.</param>
        /// <param name="surveyId">The survey id.</param>
        /// <returns>The appointment.</returns>
        public AppointmentViewModel GetAppointmentDetails(string addressId, string samplingPointId, string surveyId)
        {
            // All three key parts are required, and they are also copied straight into the
            // returned model.
            Ensure.ArgumentNotNullOrEmptyString(addressId, nameof(addressId));
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, nameof(samplingPointId));
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // Inner joins mean an address without a matching sampling point or survey row
                    // yields null, just like an unknown address. The sampling point is matched on
                    // its id and survey.
                    command.CommandText = @"
                        SELECT
                            a.Details,
                            sp.Name,
                            s.SurveyName,
                            a.AppointmentDate,
                            a.AppointmentEndDate,
                            a.LastContactDate
                        FROM
                            Addresses AS a
                        JOIN
                            SamplingPoints AS sp
                        ON
                            sp.SamplingPointId = a.SamplingPointId AND
                            sp.SurveyId = a.SurveyId
                        JOIN
                            Surveys AS s
                        ON
                            s.SurveyId = a.SurveyId
                        WHERE
                            a.AddressId = @addressId AND
                            a.SamplingPointId = @samplingPointId AND
                            a.SurveyId = @surveyId";

                    RepositoryUtils.AddInputParameter(command, "addressId", addressId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);

                    using (var reader = this._retry.RetryReader(command))
                    {
                        if (reader.Read())
                        {
                            // The three dates are read before the object is built so their nulls
                            // can be replaced with fallbacks.
                            var appointmentStart = reader.GetNullableDateTimeColumn("AppointmentDate");
                            var appointmentEnd = reader.GetNullableDateTimeColumn("AppointmentEndDate");
                            var lastContactDate = reader.GetNullableDateTimeColumn("LastContactDate");

                            // A missing start or end date becomes the current UTC time at the
                            // moment of reading, and a missing last contact date becomes
                            // DateTime.MinValue. Callers therefore never see nulls, but they
                            // cannot tell a stored date from a fallback.
                            return new AppointmentViewModel
                            {
                                Details = reader.GetString(reader.GetOrdinal("Details")),
                                SamplingPointName = reader.GetString(reader.GetOrdinal("Name")),
                                SurveyName = reader.GetString(reader.GetOrdinal("SurveyName")),
                                AddressId = addressId,
                                SamplingPointId = samplingPointId,
                                SurveyId = surveyId,
                                AppointmentDate = appointmentStart ?? DateTime.UtcNow,
                                AppointmentEndDate = appointmentEnd ?? DateTime.UtcNow,
                                LastContactDate = lastContactDate ?? DateTime.MinValue,
                            };
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all appointments.
        /// </summary>
        /// <returns>The appointments.</returns>
        public IEnumerable<AppointmentViewModel> AllAppointments
        {
            // A lazy iterator: nothing runs until enumeration starts, every new enumeration
            // queries again, and the connection stays open between yields.
            get
            {
                using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        // The inner join on SurveySettings keeps only surveys that have a row for
                        // the requested setting, so appointments in surveys without it are left
                        // out. Only addresses with an appointment are returned, earliest first.
                        command.CommandText = @"
                            SELECT
                                a.Details,
                                a.AddressId,
                                a.AppointmentDate,
                                a.AppointmentEndDate,
                                a.LastContactDate,
                                sp.SamplingPointId,
                                sp.Name,
                                s.SurveyName,
                                s.SurveyId,
                                ss.Value
                            FROM Addresses AS a
                            JOIN SamplingPoints AS sp ON
                                sp.SamplingPointId = a.SamplingPointId AND
                                sp.SurveyId = a.SurveyId
                            JOIN Surveys AS s ON
                                s.SurveyId = a.SurveyId
                            JOIN SurveySettings AS ss ON
                                ss.SurveyId = a.SurveyId AND
                                ss.Setting = @settingName
                            WHERE
                                a.AppointmentDate IS NOT NULL
                            ORDER BY
                                a.AppointmentDate";

                        // The setting name is the enum member's name as text, and it must match
                        // the Setting column exactly.
                        RepositoryUtils.AddInputParameter(command, "settingName", SurveySettingDefinition.SurveyType.ToString(), DbType.String);

                        using (var  reader = this._retry.RetryReader(command))
                        {
                            while (reader.Read())
                            {
                                // The WHERE clause excludes null AppointmentDate, so reading it as
                                // required holds for every row.
                                var appointmentStart = reader.GetRequiredDateTimeColumn("AppointmentDate");
                                var appointmentEnd = reader.GetNullableDateTimeColumn("AppointmentEndDate");
                                var lastContactDate = reader.GetNullableDateTimeColumn("LastContactDate");

                                // A missing end date falls back to the start date, which gives a
                                // zero-length appointment. A missing last contact date becomes
                                // DateTime.MinValue.
                                yield return new AppointmentViewModel
                                {
                                    Details = reader.GetStringColumn(reader.GetOrdinal("Details"), string.Empty),
                                    SamplingPointName = reader.GetString("Name"),
                                    SamplingPointId = reader.GetString("SamplingPointId"),
                                    SurveyName = reader.GetString("SurveyName"),
                                    AddressId = reader.GetString("AddressId"),
                                    SurveyId = reader.GetString("SurveyId"),
                                    SurveyType = SurveyType(reader.GetStringColumn("Value", null)),
                                    AppointmentDate = appointmentStart,
                                    AppointmentEndDate = appointmentEnd ?? appointmentStart,
                                    LastContactDate = lastContactDate ?? DateTime.MinValue,
                                };
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs no argument checks. Because it yields, the query runs only when the caller first
        /// enumerates, and the reader and connection are disposed when enumeration completes or the
        /// enumerator is disposed.
        /// </summary>
        private IEnumerable<Address> ReadAddresses(string surveyId, string samplingPointId)
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        SELECT
                            SurveyId,
                            SamplingPointId,
                            AddressId,
                            Details,
                            AddedDate,
                            AppointmentDate,
                            LocalAppointmentDate,
                            AppointmentEndDate,
                            LocalAppointmentEndDate,
                            LastContactDate,
                            SampleData
                        FROM
                            Addresses
                        WHERE
                            SurveyId = @surveyId AND
                            SamplingPointId = @samplingPointId";

                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);

                    using (var reader = this._retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            // Each row is mapped and yielded one at a time while the reader stays
                            // open, so a caller that stops early leaves the remaining rows unread.
                            yield return this.CreateAddressFromReader(reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A utility method for creating an Address object from a database reader.
        /// </summary>
        /// <param name="reader">The database reader.</param>
        /// <returns>An Address object.</returns>
        internal Address CreateAddressFromReader(IDataReader reader)
        {
            // Used by GetAddress and ReadAddresses, which both select the same eleven columns.
            // Reading by column name keeps this independent of the order in the SELECT list. A
            // null SampleData column is replaced by the converter's serialized null and goes
            // through the normal deserialize path.
            return new Address
            {
                AddressId =reader.GetString("AddressId"),
                SurveyId = reader.GetString("SurveyId"),
                SamplingPointId = reader.GetString("SamplingPointId"),
                Details = reader.GetStringColumn(reader.GetOrdinal("Details"), null),
                AddedDate = reader.GetRequiredDateTimeColumn("AddedDate"),
                LastContactDate = reader.GetNullableDateTimeColumn("LastContactDate"),
                AppointmentDate = reader.GetNullableDateTimeColumn("AppointmentDate"),
                LocalAppointmentDate = reader.GetStringColumn("LocalAppointmentDate", null),
                AppointmentEndDate = reader.GetNullableDateTimeColumn("AppointmentEndDate"),
                LocalAppointmentEndDate = reader.GetStringColumn("LocalAppointmentEndDate", null),
                SampleData = _jsonConverter.DeserializeObject<IEnumerable<AddressSampleData>>(reader.GetStringColumn("SampleData", _jsonConverter.SerializeObject(null))),
            };
        }

        /// <summary>
        /// Gets the appointment for a sampling point.
        /// </summary>
        /// <param name="surveyId">The survey id.</param>
        /// <param name="samplingPointId">The sampling point id.</param>
        /// <returns>The first appointment.</returns>
        public DateTime? GetAppointmentForSamplingPoint(string surveyId, string samplingPointId)
        {
            // Both filters are required, and the result covers every address in that sampling
            // point.
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, nameof(samplingPointId));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // Sorting descending and reading one row returns the value from the top row.
                    // For example, appointments on day 3 and day 10 give day 10. Where the top row
                    // has no appointment the result is null, and a sampling point with no
                    // addresses also gives null.
                    command.CommandText = @"
                        SELECT
                            a.AppointmentDate
                        FROM
                            Addresses AS a
                        WHERE
                            a.SurveyId = @surveyId AND
                            a.SamplingPointId = @samplingPointId
                        ORDER BY
                            a.AppointmentDate DESC";

                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);

                    using (var reader = this._retry.RetryReader(command))
                    {
                        // Only the first row of the sorted result is read; the rest are discarded
                        // when the reader is disposed.
                        if (reader.Read())
                        {
                            return reader.GetNullableDateTimeColumn("AppointmentDate");
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the sample data for an address.
        /// </summary>
        /// <param name="addressId">The address id.</param>
        /// <param name="samplingPointId">The sampling point id.</param>
        /// <param name="surveyId">The survey id.</param>
        /// <returns>The sample data.</returns>
        public IEnumerable<AddressSampleData> GetAddressSampleData(string addressId, string samplingPointId, string surveyId)
        {
            // The three ids together form the key of the address whose JSON is read.
            Ensure.ArgumentNotNullOrEmptyString(addressId, nameof(addressId));
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, nameof(samplingPointId));
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        SELECT
                            SampleData
                        FROM
                            Addresses
                        WHERE
                            AddressId = @addressId AND
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";

                    RepositoryUtils.AddInputParameter(command, "addressId", addressId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);

                    using (var reader = this._retry.RetryReader(command))
                    {
                        if (reader.Read())
                        {
                            // A null column falls back to the converter's serialized null, so it
                            // is deserialized the same way as stored text rather than being
                            // handled separately.
                            return _jsonConverter.DeserializeObject<IEnumerable<AddressSampleData>>(reader.GetStringColumn("SampleData", _jsonConverter.SerializeObject(null)));
                        }
                    }
                }
            }

            // An unknown address gives an empty list rather than null.
            return new List<AddressSampleData>();
        }

        /// <summary>
        /// Gets the first appointment for a survey.
        /// </summary>
        /// <param name="surveyId">The survey id.</param>
        /// <returns>The first appointment.</returns>
        public DateTime? GetAppointmentForSurvey(string surveyId)
        {
            // Applies the same descending top-row rule as GetAppointmentForSamplingPoint, but
            // across every sampling point of the survey.
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // Returns the AppointmentDate of the first row in descending order. That value
                    // is null when the top row has no appointment, and the method also returns
                    // null when the survey has no addresses.
                    command.CommandText = @"
                        SELECT
                            a.AppointmentDate
                        FROM
                            Addresses AS a
                        WHERE
                            a.SurveyId = @surveyId
                        ORDER BY
                            a.AppointmentDate DESC";

                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);

                    using (var reader = this._retry.RetryReader(command))
                    {
                        if (reader.Read())
                        {
                            return reader.GetNullableDateTimeColumn("AppointmentDate");
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Turns the stored SurveyType setting text into the enum. Null or empty text gives the
        /// enum's default value, zero. Any other text goes to Enum.Parse, which is case-sensitive
        /// here and throws an ArgumentException for a name it does not recognize, and that
        /// exception surfaces from inside the AllAppointments enumeration.
        /// </summary>
        public static TordeRia.Nfield.SurveyType SurveyType(string surveyTypeStringSetting)
        {
            if (string.IsNullOrEmpty(surveyTypeStringSetting))
            {
                return default(TordeRia.Nfield.SurveyType);
            }

            return (TordeRia.Nfield.SurveyType) Enum.Parse(typeof(TordeRia.Nfield.SurveyType), surveyTypeStringSetting);
        }
    }
}

/*
 * Reads and writes rows of the Addresses table for a survey's sampling points, and joins them with
 * contacts, response codes, sampling points and surveys to build view models for address lists and
 * appointments. Each public member opens its own connection from the registry's current domain
 * database, builds a parameterized text command and runs it through the retry helper. Reader rows
 * are then mapped by one of two mappers: one for the full Address entity, one for the lighter
 * AddressViewModel. No connection or transaction is shared between calls, so a store followed by
 * an update runs as separate commands on separate connections. The JSON converter turns the
 * SampleData collection into a string on write and back into objects on read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using Serilog;
using TordeRia.Logging;
using TordeRia;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// Registered through the Binding attribute as the implementation of IAddressesRepository, so
    /// consumers resolve it by that interface. Logging and database access come from
    /// RepositoryBase.
    /// </summary>
    [Binding(typeof(IAddressesRepository))]
    public class AddressesRepository : RepositoryBase, IAddressesRepository
    {
        /// <summary>
        /// Every query and non-query in this class goes through this helper instead of calling
        /// ExecuteReader or ExecuteNonQuery on the command directly.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;
        /// <summary>
        /// Used in both directions for SampleData: serializing on insert and update, and
        /// deserializing in CreateAddressFromReader.
        /// </summary>
        private readonly IJsonConverter _jsonConverter;

        /// <summary>
        /// The logger and database registry are handed to the base class; only the two dependencies
        /// kept here are checked for null in this constructor.
        /// </summary>
        public AddressesRepository(ILogger logger, IDatabaseRegistry databaseRegistry, IJsonConverter jsonConverter, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(retry, "retry");

            this._jsonConverter = jsonConverter;
            this._retry = retry;
        }

        /// <summary>
        /// Returns the address list for one sampling point, newest added first, with each address's
        /// latest contact outcome attached. IsInterviewingResumed is filled in afterwards by asking
        /// the caller's callback about each address that is still open.
        /// </summary>
        public IEnumerable<AddressViewModel> GetAddressesForSamplingPoint(string surveyId, string samplingPointId, Func<string, string, string, bool> canBeResumed)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
            Ensure.ArgumentNotNull(canBeResumed, "canBeResumed");

            // The results are collected into a list rather than yielded, so the reader and
            // connection are closed before any callback runs.
            var addresses = new List<AddressViewModel>();

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // The c1/c2 self-join keeps only each address's latest contact: a c1 row
                    // survives when no c2 row has a later StartContactDate. With contacts at 09:00
                    // and 11:00, the 09:00 row finds the 11:00 row as c2 and is dropped, and the
                    // 11:00 row finds none and is kept. An address with no contacts keeps one row
                    // with a null c1. If two contacts share the latest StartContactDate, both pass
                    // and the address appears once for each.
                    cmd.CommandText = @"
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
                            rc.ResponseCode = c1.ResponseCode AND
                            ((SELECT
                                COUNT(SurveyId)
                            FROM
                                SurveyResponseCodes
                            WHERE
                                SurveyId = @surveyId) = 0)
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
                    // Both named parameters are bound before execution. The query uses @surveyId
                    // three times, in the subquery, the SurveyResponseCodes join and the WHERE
                    // clause, but a single binding serves all of them.
                    RepositoryUtils.AddInputParameter(cmd, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "samplingPointId", samplingPointId, DbType.String);

                    // The reader is consumed completely inside these using blocks, because
                    // CreateAddressViewModelFromReader reads column values from the current row.
                    using (IDataReader reader = _retry.RetryReader(cmd))
                    {
                        while (reader.Read())
                        {
                            addresses.Add(CreateAddressViewModelFromReader(reader));
                        }
                    }                    
                }
            }
                
            // This runs after the connection is disposed, so the callback works without this
            // method holding a connection open.
            foreach (var address in addresses)
            {
                // The && short-circuits, so canBeResumed is called only for addresses whose latest
                // contact is not final. A final address, or one whose IsFinal column was read as
                // true, gets false without the callback being called.
                address.IsInterviewingResumed = address.IsInterviewingAllowed &&
                                                canBeResumed(address.AddressId, address.SamplingPointId, address.SurveyId);
            }
            
            // An unmatched sampling point returns an empty list, not null.
            return addresses;
        }

        /// <summary>
        /// Unlike the other readers, this passes the ids straight on without argument checks.
        /// Because ReadAddresses is an iterator, no query runs until the caller starts enumerating.
        /// </summary>
        public IEnumerable<Address> GetAddresses(string surveyId, string samplingPointId)
        {
            return this.ReadAddresses(surveyId, samplingPointId);
        }

        /// <summary>
        /// Loads one full Address entity by its three-part key (address, sampling point, survey),
        /// or returns null when no row matches.
        /// </summary>
        public Address GetAddress(string addressId, string samplingPointId, string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(addressId, "addressId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Selects every column CreateAddressFromReader reads, including SampleData and
                    // the local appointment strings, which the view-model queries leave out.
                    cmd.CommandText = @"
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
                    RepositoryUtils.AddInputParameter(cmd, "addressId", addressId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "surveyId", surveyId, DbType.String);

                    using (IDataReader reader = _retry.RetryReader(cmd))
                    {
                        // Only the first row is mapped. The three ids together identify an address
                        // in every WHERE clause of this class, so at most one row is expected.
                        if (reader.Read())
                        {
                            // Returning from inside the using blocks still disposes the reader,
                            // the command and the connection.
                            return this.CreateAddressFromReader(reader);
                        }
                    }
                }
            }

            // Reached when the reader yields no row.
            return null;
        }

        /// <summary>
        /// Inserts a new address row from the given entity. If AddressId is null, a new one is
        /// generated before the insert.
        /// </summary>
        public void StoreAddress(Address address)
        {
            Ensure.ArgumentNotNull(address, "address");

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                // The generated GUID is written back onto the caller's object, so after the call
                // the caller can read the id that was stored. Only null triggers generation; an
                // empty string is inserted as it is.
                address.AddressId = address.AddressId ?? Guid.NewGuid().ToString();

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // All eleven columns are written explicitly, including LastContactDate and
                    // AddedDate, which UpdateAddress never changes afterwards.
                    cmd.CommandText = @"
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

                    RepositoryUtils.AddInputParameter(cmd, "samplingPointId", address.SamplingPointId, DbType.String);        
                    RepositoryUtils.AddInputParameter(cmd, "surveyId", address.SurveyId, DbType.String);            
                    RepositoryUtils.AddInputParameter(cmd, "addressId", address.AddressId, DbType.String);           
                    // AddedDate comes from the caller and is not set here. The ORDER BY in
                    // GetAddressesForSamplingPoint sorts on this value.
                    RepositoryUtils.AddInputParameter(cmd, "addedDate", address.AddedDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(cmd, "details", address.Details, DbType.String);          
                    RepositoryUtils.AddInputParameter(cmd, "lastContactDate", address.LastContactDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(cmd, "appointmentDate", address.AppointmentDate, DbType.DateTime);
                    // The local appointment values are stored as strings alongside the DateTime
                    // columns, so both forms of each appointment time live in the row.
                    RepositoryUtils.AddInputParameter(cmd, "localAppointmentDate", address.LocalAppointmentDate, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "appointmentEndDate", address.AppointmentEndDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(cmd, "localAppointmentEndDate", address.LocalAppointmentEndDate, DbType.String);
                    // SampleData is stored as a JSON string produced by the converter.
                    // CreateAddressFromReader reverses this with DeserializeObject into
                    // IEnumerable<AddressSampleData>.
                    RepositoryUtils.AddInputParameter(cmd, "sampleData", _jsonConverter.SerializeObject(address.SampleData, true), DbType.String);
                    // The affected-row count is logged at debug level only. Unlike UpdateAddress,
                    // a count other than 1 is not flagged here.
                    var count = _retry.RetryNonQuery(cmd);
                    Log.WithCustomProperty("SurveyId", address.SurveyId)
                        .WithCustomProperty("SamplingPointId", address.SamplingPointId)
                        .WithCustomProperty("AddressId", address.AddressId)
                        .WithCustomProperty("Count", count)
                        .Debug("Addresses inserted");
                }
            }
        }

        /// <summary>
        /// Single-address version of GetAddressesForSamplingPoint. It uses the same latest-contact
        /// self-join and the same resume rule, but takes the response code description from
        /// ResponseCodes only, with no survey-specific lookup.
        /// </summary>
        public AddressViewModel FindAddress(string addressId, string samplingPointId, string surveyId, Func<string, string, string, bool> canBeResumed)
        {
            Ensure.ArgumentNotNullOrEmptyString(addressId, "addressId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNull(canBeResumed, "canBeResumed");

            // Stays null when no row matches, and the resume check below is then skipped.
            AddressViewModel address = null;

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // The extra InterviewResults join adds no selected column. Only the first row
                    // returned by the reader is mapped.
                    cmd.CommandText = @"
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
                    RepositoryUtils.AddInputParameter(cmd, "addressId", addressId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "surveyId", surveyId, DbType.String);

                    using (IDataReader reader = _retry.RetryReader(cmd))
                    {
                        if (reader.Read())
                        {
                            address = CreateAddressViewModelFromReader(reader);
                        }
                    }                    
                }
            }

            // The callback is only consulted when an address was found and its latest contact is
            // not final, matching the rule in the list method.
            if (address != null)
            {
                address.IsInterviewingResumed = address.IsInterviewingAllowed &&
                                    canBeResumed(address.AddressId, address.SamplingPointId, address.SurveyId);
            }

            return address;
        }

        /// <summary>
        /// Rewrites the editable columns of an existing address, matched by its three ids.
        /// AddedDate and LastContactDate are left as they are; LastContactDate has its own
        /// UpdateLastContactDate method.
        /// </summary>
        public void UpdateAddress(Address address)
        {
            Ensure.ArgumentNotNull(address, "address");

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Details, both appointment pairs and SampleData are overwritten even when
                    // null on the entity, so a null value on the entity clears the stored one.
                    cmd.CommandText = @"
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
                    RepositoryUtils.AddInputParameter(cmd, "addressId", address.AddressId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "samplingPointId", address.SamplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "surveyId", address.SurveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "details", address.Details, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "appointmentDate", address.AppointmentDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(cmd, "localAppointmentDate", address.LocalAppointmentDate, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "appointmentEndDate", address.AppointmentEndDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(cmd, "localAppointmentEndDate", address.LocalAppointmentEndDate, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "sampleData", _jsonConverter.SerializeObject(address.SampleData, true), DbType.String);
                    // The count is logged at debug level first, and then again as an error when it
                    // is not exactly 1.
                    var count = _retry.RetryNonQuery(cmd);
                    Log.WithCustomProperty("SurveyId", address.SurveyId)
                        .WithCustomProperty("SamplingPointId", address.SamplingPointId)
                        .WithCustomProperty("AddressId", address.AddressId)
                        .WithCustomProperty("Count", count)
                        .Debug("Addresses updated");
                    // Zero means no row matched the three ids, for example an address that was
                    // never stored. Neither case throws, so callers get no signal beyond the log
                    // entry.
                    if (count != 1)
                    {
                        Log.WithCustomProperty("SurveyId", address.SurveyId)
                        .WithCustomProperty("SamplingPointId", address.SamplingPointId)
                        .WithCustomProperty("AddressId", address.AddressId)
                        .WithCustomProperty("Count", count)
                        .Error("Unexpected number of address updates");
                    }
                }
            }
        }

        /// <summary>
        /// Builds the appointment editor model for one address. Inner joins to SamplingPoints and
        /// Surveys supply the display names, so an address whose sampling point or survey row is
        /// missing yields null, just as a missing address does.
        /// </summary>
        public AppointmentViewModel GetAppointmentDetails(string addressId, string samplingPointId, string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(addressId, "addressId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = @"
                        SELECT
                            a.Details,
                            sp.Name,
                            s.SurveyName,
                            a.AppointmentDate,
                            a.AppointmentEndDate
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
                    RepositoryUtils.AddInputParameter(cmd, "addressId", addressId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "surveyId", surveyId, DbType.String);

                    using (IDataReader reader = _retry.RetryReader(cmd))
                    {
                        if (reader.Read())
                        {
                            // Both dates are read as nullable first, so a missing appointment can
                            // be replaced below.
                            var appointmentDate = reader.GetNullableDateTimeColumn("AppointmentDate");
                            var appointmentEndDate = reader.GetNullableDateTimeColumn("AppointmentEndDate");

                            // When a date is absent it becomes the current UTC time. An address
                            // with no appointment therefore opens with start and end both set to
                            // now, for example 10:15 UTC for each, not null.
                            return new AppointmentViewModel
                            {
                                AddressDetails = reader.GetStringColumn(reader.GetOrdinal("Details"), string.Empty),
                                SamplingPointName = reader.GetString(reader.GetOrdinal("Name")),
                                SurveyName = reader.GetString(reader.GetOrdinal("SurveyName")),
                                AddressId = addressId,
                                SamplingPointId = samplingPointId,
                                SurveyId = surveyId,
                                AppointmentDate = appointmentDate.HasValue ? appointmentDate.Value : DateTime.UtcNow,
                                AppointmentEndDate = appointmentEndDate.HasValue ? appointmentEndDate.Value : DateTime.UtcNow
                            };
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the AppointmentDate of the first row in descending date order for the sampling
        /// point. The result is null when there are no addresses, and also when that first row's
        /// date is itself null.
        /// </summary>
        public DateTime? GetAppointmentForSamplingPoint(string surveyId, string samplingPointId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = @"
                        SELECT
                            a.AppointmentDate
                        FROM
                            Addresses AS a
                        WHERE
                            a.SurveyId = @surveyId AND
                            a.SamplingPointId = @samplingPointId
                        ORDER BY
                            a.AppointmentDate DESC";
                    RepositoryUtils.AddInputParameter(cmd, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "samplingPointId", samplingPointId, DbType.String);

                    using (IDataReader reader = _retry.RetryReader(cmd))
                    {
                        // Only the first row is read; the rest of the ordered result is ignored.
                        if (reader.Read())
                        {
                            return reader.GetNullableDateTimeColumn("AppointmentDate");
                        }
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Survey-wide version of GetAppointmentForSamplingPoint. It takes the first
        /// AppointmentDate in descending order across all sampling points of the survey, with the
        /// same null cases.
        /// </summary>
        public DateTime? GetAppointmentForSurvey(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = @"
                        SELECT
                            a.AppointmentDate
                        FROM
                            Addresses AS a
                        WHERE
                            a.SurveyId = @surveyId
                        ORDER BY
                            a.AppointmentDate DESC";
                    RepositoryUtils.AddInputParameter(cmd, "surveyId", surveyId, DbType.String);

                    using (IDataReader reader = _retry.RetryReader(cmd))
                    {
                        if (reader.Read())
                        {
                            return reader.GetNullableDateTimeColumn("AppointmentDate");
                        }
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Maps one row of the latest-contact queries into an AddressViewModel. The
        /// IsInterviewingResumed flag is left for the caller to set.
        /// </summary>
        private static AddressViewModel CreateAddressViewModelFromReader(IDataReader reader)
        {
            // IsFinal is null when the address has no contact, because the LEFT JOIN yields no c1
            // row. The default false then makes interviewing allowed. A final latest contact
            // (IsFinal true) gives false.
            var isInterviewingAllowed = !reader.GetBooleanColumn("IsFinal", false);
            var addressId = reader.GetString(reader.GetOrdinal("AddressId"));
            var samplingPointId = reader.GetString(reader.GetOrdinal("SamplingPointId"));
            var surveyId = reader.GetString(reader.GetOrdinal("SurveyId"));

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
                IsInterviewingAllowed = isInterviewingAllowed
            };
        }

        /// <summary>
        /// Sets only LastContactDate on one address, matched by its three ids. Unlike
        /// UpdateAddress, the affected-row count is logged at debug level only, even when it is
        /// zero.
        /// </summary>
        public void UpdateLastContactDate(string addressId, string samplingPointId, string surveyId, DateTime lastContactDate)
        {
            Ensure.ArgumentNotNullOrEmptyString(addressId, "addressId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // The column name addressId is written in lower case here, unlike the other
                    // statements.
                    cmd.CommandText = @"
                        UPDATE
                            Addresses 
                        SET
                            LastContactDate = @lastContactDate
                        WHERE
                            addressId = @addressId AND
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId";
                    RepositoryUtils.AddInputParameter(cmd, "addressId", addressId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(cmd, "lastContactDate", lastContactDate, DbType.DateTime);
                    var count = _retry.RetryNonQuery(cmd);
                    Log.WithCustomProperty("SurveyId", surveyId)
                        .WithCustomProperty("SamplingPointId", samplingPointId)
                        .WithCustomProperty("AddressId", addressId)
                        .WithCustomProperty("Count", count)
                        .Debug("Addresses last contact date is updated");
                }
            }
        }

        /// <summary>
        /// Lists every address that has an appointment, across all surveys, in ascending date
        /// order, with survey and sampling point names. The getter is an iterator: each enumeration
        /// reruns the query, and the connection stays open until enumeration finishes or the
        /// enumerator is disposed.
        /// </summary>
        public IEnumerable<AppointmentViewModel> AllAppointments
        {
            get
            {
                using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
                {
                    connection.Open();

                    using (IDbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = @"
                            SELECT
                                a.Details,
                                a.AddressId,
                                a.AppointmentDate,
                                a.AppointmentEndDate,
                                sp.SamplingPointId,
                                sp.Name,
                                s.SurveyName,
                                s.SurveyId
                            FROM Addresses AS a
                            JOIN SamplingPoints AS sp ON
                                sp.SamplingPointId = a.SamplingPointId AND
                                sp.SurveyId = a.SurveyId
                            JOIN Surveys AS s ON
                                s.SurveyId = a.SurveyId
                            WHERE
                                a.AppointmentDate IS NOT NULL
                            ORDER BY
                                a.AppointmentDate";
                        // Rows are yielded while the reader is open, so a caller that stops
                        // enumerating early should dispose the enumerator (foreach does) to
                        // release the connection.
                        using (IDataReader reader = _retry.RetryReader(command))
                        {
                            while (reader.Read())
                            {
                                // AppointmentDate cannot be null after the WHERE filter; the end
                                // date can be.
                                var appointmentDate = reader.GetRequiredDateTimeColumn("AppointmentDate");
                                var appointmentEndDate = reader.GetNullableDateTimeColumn("AppointmentEndDate");

                                yield return new AppointmentViewModel
                                {
                                    AddressDetails = reader.GetStringColumn(reader.GetOrdinal("Details"), string.Empty),
                                    SamplingPointName = reader.GetString("Name"),
                                    SamplingPointId = reader.GetString("SamplingPointId"),
                                    SurveyName = reader.GetString("SurveyName"),
                                    AddressId = reader.GetString("AddressId"),
                                    SurveyId = reader.GetString("SurveyId"),
                                    AppointmentDate = appointmentDate,
                                    AppointmentEndDate = appointmentEndDate.HasValue ? appointmentEndDate.Value : appointmentDate
                                };
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazy reader behind GetAddresses. It opens its connection on the first MoveNext and
        /// yields one full Address per row, in no specified order.
        /// </summary>
        private IEnumerable<Address> ReadAddresses(string surveyId, string samplingPointId)
        {
            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand command = connection.CreateCommand())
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

                    using (IDataReader reader = _retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            // Each row is mapped while the reader is positioned on it; the caller
                            // receives entities one at a time as it enumerates.
                            yield return this.CreateAddressFromReader(reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a full Addresses row into an Address entity. It expects every column selected by
        /// GetAddress and ReadAddresses to be present in the reader. The key columns and AddedDate
        /// use the required accessors; the other columns accept null.
        /// </summary>
        internal Address CreateAddressFromReader(IDataReader reader)
        {
            // When the SampleData column is null, the converter's serialization of null is used as
            // the fallback text. Deserializing it gives SampleData whatever the converter returns
            // for that input, rather than passing a null string to DeserializeObject.
            return new Address
            {
                AddressId = reader.GetRequiredStringColumn("AddressId"),
                SurveyId = reader.GetRequiredStringColumn("SurveyId"),
                SamplingPointId = reader.GetRequiredStringColumn("SamplingPointId"),
                Details = reader.GetStringColumn(reader.GetOrdinal("Details"), null),
                AddedDate = reader.GetRequiredDateTimeColumn("AddedDate"),
                LastContactDate = reader.GetNullableDateTimeColumn("LastContactDate"),
                AppointmentDate = reader.GetNullableDateTimeColumn("AppointmentDate"),
                LocalAppointmentDate = reader.GetStringColumn("LocalAppointmentDate", null),
                AppointmentEndDate = reader.GetNullableDateTimeColumn("AppointmentEndDate"),
                LocalAppointmentEndDate = reader.GetStringColumn("LocalAppointmentEndDate", null),
                SampleData = _jsonConverter.DeserializeObject<IEnumerable<AddressSampleData>>(reader.GetStringColumn("SampleData", _jsonConverter.SerializeObject(null)))
            };
        }
    }
}

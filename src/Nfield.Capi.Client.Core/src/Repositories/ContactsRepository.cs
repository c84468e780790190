/*
 * Stores and reads contact rows in the Contacts table of the current domain database. Each public
 * method opens its own connection from DatabaseRegistry.CurrentDomainDatabase and disposes it
 * before returning. Every command runs through the retry helper rather than the command's own
 * Execute methods. Inserts and updates bind all contact fields as named parameters. Reads filter
 * on address, sampling point and survey together, and return the newest rows first by rowid. The
 * shared ReadContacts iterator feeds both GetContacts and GetLastContactForAddress, and
 * CreateContactFromReader turns each row back into a Contact.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// Repository for contact records; every statement is executed through _retry's RetryNonQuery
    /// or RetryReader, so changes to how commands are executed belong in that helper and not here.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Binding(typeof(IContactsRepository))]
    public class ContactsRepository : RepositoryBase, IContactsRepository
    {
        /// <summary>
        /// Retry helper through which every command in this class is executed; the constructor
        /// rejects null, so it is always set afterwards.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        /// <summary>
        /// The logger and registry are handed to RepositoryBase, which provides the Log and
        /// DatabaseRegistry members used by every method below.
        /// </summary>
        public ContactsRepository(Serilog.ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, nameof(retry));

            this._retry = retry;
        }

        /// <summary>
        /// Inserts contact as a new row and returns the same instance. When createId is true, any
        /// existing ContactId is overwritten with a new GUID string before the insert, so the
        /// caller sees the generated id on the object it passed in. With createId false, ContactId
        /// is not validated and is inserted exactly as the caller set it.
        /// </summary>
        public Contact StoreContact(Contact contact, bool createId)
        {
            Ensure.ArgumentNotNull(contact, nameof(contact));
            // Only AddressId is required here; the other key fields are bound as they are,
            // whatever their value.
            Ensure.ArgumentNotNullOrEmptyString(contact.AddressId, "addressId");

            using (IDbConnection connection = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                // The id is assigned before the command is built, because the contactId parameter
                // below reads it from the object.
                if (createId)
                {
                    contact.ContactId = System.Guid.NewGuid().ToString();
                }

                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The column list and the VALUES list must stay in matching order. Parameters
                    // are bound by name, so the order of the AddInputParameter calls need not
                    // follow them; for example, contactId is added first here although it is the
                    // fourth column.
                    command.CommandText = @"
                        INSERT INTO
                            Contacts
                         (
                            AddressId,
                            SamplingPointId,
                            SurveyId,
                            ContactId,
                            InterviewerId,
                            StartContactDate,
                            LocalStartContactDate,
                            StartContactLocation,
                            EndContactDate,
                            LocalEndContactDate,
                            StartInterviewDate,
                            LocalStartInterviewDate,
                            EndInterviewDate,
                            LocalEndInterviewDate,
                            ResponseCode,
                            IsFinal)
                        VALUES (
                            @addressId,
                            @samplingPointId,
                            @surveyId,
                            @contactId,
                            @interviewerId,
                            @startContactDate,
                            @localStartContactDate,
                            @startContactLocation,
                            @endContactDate,
                            @localEndContactDate,
                            @startInterviewDate,
                            @localStartInterviewDate,
                            @endInterviewDate,
                            @localEndInterviewDate,
                            @responseCode,
                            @isFinal)";

                    RepositoryUtils.AddInputParameter(command, "contactId", contact.ContactId);
                    RepositoryUtils.AddInputParameter(command, "addressId", contact.AddressId);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", contact.SamplingPointId);
                    RepositoryUtils.AddInputParameter(command, "surveyId", contact.SurveyId);
                    RepositoryUtils.AddInputParameter(command, "interviewerId", contact.InterviewerId);
                    // The UTC-style timestamps are bound as DbType.DateTime, while each Local*
                    // value is passed as the string the caller supplied, with no type given.
                    RepositoryUtils.AddInputParameter(command, "startContactDate", contact.StartContactDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localStartContactDate", contact.LocalStartContactDate);
                    // The location JSON is serialised compactly with Formatting.None; a null
                    // location stays null through the ?. operator instead of throwing.
                    RepositoryUtils.AddInputParameter(command, "startContactLocation", contact.StartContactLocation?.ToString(Formatting.None));
                    RepositoryUtils.AddInputParameter(command, "endContactDate", contact.EndContactDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localEndContactDate", contact.LocalEndContactDate);
                    RepositoryUtils.AddInputParameter(command, "startInterviewDate", contact.StartInterviewDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localStartInterviewDate", contact.LocalStartInterviewDate);
                    RepositoryUtils.AddInputParameter(command, "endInterviewDate", contact.EndInterviewDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localEndInterviewDate", contact.LocalEndInterviewDate);
                    RepositoryUtils.AddInputParameter(command, "responseCode", contact.ResponseCode, DbType.Int32);
                    RepositoryUtils.AddInputParameter(command, "isFinal", contact.IsFinal, DbType.Boolean);

                    // The row count is only logged; an insert that affects no rows is not treated
                    // as a failure here, unlike in UpdateContact.
                    int rowsAffected = this._retry.RetryNonQuery(command);

                    this.Log
                        .WithCustomProperty("SurveyId", contact.SurveyId)
                        .WithCustomProperty("ContactId", contact.ContactId)
                        .WithCustomProperty("SamplingPointId", contact.SamplingPointId)
                        .WithCustomProperty("AddressId", contact.AddressId)
                        .WithCustomProperty("count", rowsAffected)
                        .Debug("Contacts inserted");
                }
            }

            // The same object is returned, including any id generated above.
            return contact;
        }

        /// <summary>
        /// Overwrites every column of the row whose ContactId matches, taking all values from
        /// contact. A field the caller leaves unset is therefore written too rather than kept from
        /// the stored row, so callers should pass a fully populated contact, for example one
        /// obtained from GetContacts.
        /// </summary>
        public Contact UpdateContact(Contact contact)
        {
            Ensure.ArgumentNotNull(contact, nameof(contact));
            // ContactId is the only key of the update, so it must be present; AddressId is not
            // checked here, unlike in StoreContact.
            Ensure.ArgumentNotNullOrEmptyString(contact.ContactId, "contact.ContactId");

            using (IDbConnection connection = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        UPDATE
                            Contacts
                        SET
                            AddressId = @addressId,
                            SamplingPointId = @samplingPointId,
                            SurveyId = @surveyId,
                            InterviewerId = @interviewerId,
                            StartContactDate = @startContactDate,
                            LocalStartContactDate = @localStartContactDate,
                            StartContactLocation = @startContactLocation,
                            EndContactDate = @endContactDate,
                            LocalEndContactDate = @localEndContactDate,
                            StartInterviewDate = @startInterviewDate,
                            LocalStartInterviewDate = @localStartInterviewDate,
                            EndInterviewDate = @endInterviewDate,
                            LocalEndInterviewDate = @localEndInterviewDate,
                            ResponseCode = @responseCode,
                            IsFinal = @isFinal
                        WHERE
                            ContactId = @contactId";

                    RepositoryUtils.AddInputParameter(command, "addressId", contact.AddressId);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", contact.SamplingPointId);
                    RepositoryUtils.AddInputParameter(command, "surveyId", contact.SurveyId);
                    RepositoryUtils.AddInputParameter(command, "interviewerId", contact.InterviewerId);
                    RepositoryUtils.AddInputParameter(command, "startContactDate", contact.StartContactDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localStartContactDate", contact.LocalStartContactDate);
                    RepositoryUtils.AddInputParameter(command, "startContactLocation", contact.StartContactLocation?.ToString(Formatting.None));
                    RepositoryUtils.AddInputParameter(command, "endContactDate", contact.EndContactDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localEndContactDate", contact.LocalEndContactDate);
                    RepositoryUtils.AddInputParameter(command, "startInterviewDate", contact.StartInterviewDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localStartInterviewDate", contact.LocalStartInterviewDate);
                    RepositoryUtils.AddInputParameter(command, "endInterviewDate", contact.EndInterviewDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "localEndInterviewDate", contact.LocalEndInterviewDate);
                    RepositoryUtils.AddInputParameter(command, "responseCode", contact.ResponseCode, DbType.Int32);
                    RepositoryUtils.AddInputParameter(command, "isFinal", contact.IsFinal, DbType.Boolean);
                    // contactId is used only in the WHERE clause; every other parameter feeds the
                    // SET list.
                    RepositoryUtils.AddInputParameter(command, "contactId", contact.ContactId);

                    int rowsAffected = this._retry.RetryNonQuery(command);

                    this.Log
                        .WithCustomProperty("SurveyId", contact.SurveyId)
                        .WithCustomProperty("ContactId", contact.ContactId)
                        .WithCustomProperty("SamplingPointId", contact.SamplingPointId)
                        .WithCustomProperty("AddressId", contact.AddressId)
                        .WithCustomProperty("count", rowsAffected)
                        .Debug("Contacts updated");
                    // Exactly one row is expected. Zero (no row with that id) or more than one is
                    // logged as an error, but no exception is raised and the contact is still
                    // returned as if the update had succeeded.
                    if (rowsAffected != 1)
                    {
                        // Log this as an error but continue.
                        this.Log
                            .WithCustomProperty("SurveyId", contact.SurveyId)
                            .WithCustomProperty("ContactId", contact.ContactId)
                            .WithCustomProperty("SamplingPointId", contact.SamplingPointId)
                            .WithCustomProperty("AddressId", contact.AddressId)
                            .WithCustomProperty("count", rowsAffected)
                            .Error("Unexpected number of contact updates");
                    }
                }
            }

            return contact;
        }

        /// <summary>
        /// Builds display summaries of the contacts for one address, sampling point and survey,
        /// newest first by rowid. The description prefers the survey-specific response code text
        /// over the general one. For example, if code 12 has survey text "A" and general text "B",
        /// the result is "A". If only the general text exists, it is "B". If neither exists or
        /// ResponseCode is null, it is null. All rows are read into a list before the connection
        /// closes.
        /// </summary>
        public IEnumerable<ContactViewModel> GetContactList(string addressId, string samplingPointId, string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(addressId, nameof(addressId));
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, nameof(samplingPointId));
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));

            var result = new List<ContactViewModel>();

            using (IDbConnection connection = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // Both joins are LEFT joins, so contacts with an unknown or null response code
                    // are still returned. The survey condition sits in the ON clause rather than
                    // the WHERE clause, so a missing survey-specific row leaves Description to
                    // fall back on ResponseCodes instead of dropping the contact.
                    command.CommandText = @"
                        SELECT
                            c.rowid,
                            c.ContactId,
                            c.StartContactDate,
                            c.ResponseCode,
                            c.IsFinal,
                            coalesce(src.Description,rc.Description) AS Description
                        FROM
                            Contacts AS c
                        LEFT OUTER JOIN
                            ResponseCodes AS rc
                        ON
                            rc.ResponseCode = c.ResponseCode
                        LEFT OUTER JOIN
                            SurveyResponseCodes AS src
                        ON
                            src.ResponseCode = c.ResponseCode AND
                            src.SurveyId = @surveyId
                        WHERE
                            c.AddressId = @addressId AND
                            c.SamplingPointId = @samplingPointId AND
                            c.SurveyId = @surveyId
                        ORDER BY
                            c.rowid DESC";

                    RepositoryUtils.AddInputParameter(command, "addressId", addressId);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId);
                    // @surveyId appears twice in the SQL, in the join condition and in the filter,
                    // but is bound once by name.
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId);

                    using (IDataReader reader = this._retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            // StartContactDate is read directly with GetDateTime, so the query
                            // assumes this column is populated. IsFinal falls back to false and
                            // the description to null through the column helpers.
                            result.Add(new ContactViewModel()
                            {
                                ContactId = reader.GetString(reader.GetOrdinal("ContactId")),
                                StartContactDate = reader.GetDateTime(reader.GetOrdinal("StartContactDate")),
                                ResponseCode = reader.GetNullableInt32Column(reader.GetOrdinal("ResponseCode")),
                                IsFinal = reader.GetBooleanColumn("IsFinal", false),
                                ResponseCodeDescription = reader.GetStringColumn(reader.GetOrdinal("Description"), null),
                            });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// ToList forces the lazy ReadContacts iterator to run to the end, so the reader and
        /// connection are disposed before the list is returned and argument checks happen during
        /// this call.
        /// </summary>
        public IEnumerable<Contact> GetContacts(string addressId, string samplingPointId, string surveyId)
        {
            return this.ReadContacts(addressId, samplingPointId, surveyId).ToList();
        }

        /// <summary>
        /// Returns the row with the highest rowid for the three keys, or null when there is none.
        /// The LIMIT 1 in the query means SingleOrDefault can never see two rows and throw.
        /// </summary>
        public Contact GetLastContactForAddress(string addressId, string samplingPointId, string surveyId)
        {
            return this.ReadContacts(addressId, samplingPointId, surveyId, lastOne: true).SingleOrDefault();
        }

        /// <summary>
        /// Lazy iterator: argument checks, opening the connection and running the query only happen
        /// when enumeration starts, not when the method is called. The connection and reader stay
        /// open while the caller enumerates. A caller that stops early releases them only when the
        /// enumerator is disposed. Both public callers enumerate immediately, which keeps this
        /// contained.
        /// </summary>
        private IEnumerable<Contact> ReadContacts(string addressId, string samplingPointId, string surveyId, bool lastOne = false)
        {
            Ensure.ArgumentNotNullOrEmptyString(addressId, nameof(addressId));
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, nameof(samplingPointId));
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));

            using (IDbConnection connection = this.DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        SELECT
                            rowid,
                            ContactId,
                            AddressId,
                            SamplingPointId,
                            SurveyId,
                            InterviewerId,
                            StartContactDate,
                            LocalStartContactDate,
                            StartContactLocation,
                            EndContactDate,
                            LocalEndContactDate,
                            StartInterviewDate,
                            LocalStartInterviewDate,
                            EndInterviewDate,
                            LocalEndInterviewDate,
                            ResponseCode,
                            IsFinal
                        FROM
                            Contacts
                        WHERE
                            AddressId = @addressId AND
                            SamplingPointId = @samplingPointId AND
                            SurveyId = @surveyId
                        ORDER BY
                            rowid DESC";

                    // The clause is appended after ORDER BY, so it must remain the last text in
                    // the statement; the leading space keeps it apart from the final "DESC".
                    if (lastOne)
                    {
                        command.CommandText += " LIMIT 1";
                    }

                    RepositoryUtils.AddInputParameter(command, "addressId", addressId);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId);
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId);

                    using (IDataReader reader = this._retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            // Each row is mapped and handed out one at a time while the reader is
                            // still open.
                            yield return CreateContactFromReader(reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the current reader row to a Contact by column name, so the query must select every
        /// column named here; the narrower GetContactList query could not use it. StartContactDate
        /// goes through the required date helper, while the other three timestamps use the nullable
        /// one. The Local* strings default to null, the stored location text is read back through
        /// GetJsonColumn, and IsFinal falls back to false.
        /// </summary>
        internal static Contact CreateContactFromReader(IDataReader reader)
        {
            return new Contact()
            {
                AddressId = reader.GetString("AddressId"),
                SamplingPointId = reader.GetString("SamplingPointId"),
                SurveyId = reader.GetString("SurveyId"),
                ContactId = reader.GetString("ContactId"),
                InterviewerId = reader.GetString("InterviewerId"),
                StartContactDate = reader.GetRequiredDateTimeColumn("StartContactDate"),
                LocalStartContactDate = reader.GetStringColumn("LocalStartContactDate", null),
                StartContactLocation = reader.GetJsonColumn("StartContactLocation"),
                EndContactDate = reader.GetNullableDateTimeColumn("EndContactDate"),
                LocalEndContactDate = reader.GetStringColumn("LocalEndContactDate", null),
                StartInterviewDate = reader.GetNullableDateTimeColumn("StartInterviewDate"),
                LocalStartInterviewDate = reader.GetStringColumn("LocalStartInterviewDate", null),
                EndInterviewDate = reader.GetNullableDateTimeColumn("EndInterviewDate"),
                LocalEndInterviewDate = reader.GetStringColumn("LocalEndInterviewDate", null),
                ResponseCode = reader.GetNullableInt32Column(reader.GetOrdinal("ResponseCode")),
                IsFinal = reader.GetBooleanColumn("IsFinal", false)
            };
        }
    }
}

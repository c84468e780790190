/*
 * Persists and reads survey contact records in the Contacts table of the current domain database.
 * Each public method opens its own connection from DatabaseRegistry.CurrentDomainDatabase, builds
 * a parameterised SQL command and runs it through the injected retry helper, so no connection or
 * command is shared between calls. Writes return the same Contact instance they were given, after
 * StoreContact may have set a new id on it. Full contacts are read through the lazy ReadContacts
 * iterator and CreateContactFromReader, while GetContactList reads a lighter view model with a
 * response code description chosen per survey. Both kinds of read list the most recently inserted
 * rows first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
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
	/// The Binding attribute registers this class as the implementation of IContactsRepository for
	/// the dependency-injection container.
	/// </summary>
	[Binding(typeof(IContactsRepository))]
	public class ContactsRepository : RepositoryBase, IContactsRepository
	{
		/// <summary>
		/// Every query and non-query in this class runs through this helper rather than directly on
		/// the command.
		/// </summary>
		private readonly ICapiRepositoryRetry _retry;

		public ContactsRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
		    : base(logger, databaseRegistry)
		{
		    Ensure.ArgumentNotNull(retry, "retry");
            _retry = retry;
		}

		/// <summary>
		/// Inserts one contact row and returns the same instance. AddressId must be non-empty;
		/// ContactId is not checked, so with createId false the caller must already have set it.
		/// </summary>
		public Contact StoreContact(Contact contact, bool createId)
		{
			Ensure.ArgumentNotNull(contact, "contact");
			Ensure.ArgumentNotNullOrEmptyString(contact.AddressId, "addressId");

			using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
			{
				connection.Open();

			    // The new id is written into the caller's object before the insert, so the caller
			    // sees the generated id both on the returned value and on the instance it passed
			    // in.
			    if (createId)
			    {
			        contact.ContactId = Guid.NewGuid().ToString();
			    }

                using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandType = CommandType.Text;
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

                    // The SQL refers to each value by its @name, so the order in which parameters
                    // are added need not match the column order.
                    command.AddInputParameter("contactId", contact.ContactId, DbType.String);
                    command.AddInputParameter("addressId", contact.AddressId, DbType.String);
                    command.AddInputParameter("samplingPointId", contact.SamplingPointId, DbType.String);
                    command.AddInputParameter("surveyId", contact.SurveyId, DbType.String);
                    command.AddInputParameter("interviewerId", contact.InterviewerId, DbType.String);
                    command.AddInputParameter("startContactDate", contact.StartContactDate, DbType.DateTime);
                    command.AddInputParameter("localStartContactDate", contact.LocalStartContactDate, DbType.String);
                    // The location is stored as compact JSON text on one line; a null location
                    // gives a null value through the null-conditional call instead of throwing.
                    command.AddInputParameter("startContactLocation", contact.StartContactLocation?.ToString(Newtonsoft.Json.Formatting.None), DbType.String);
                    command.AddInputParameter("endContactDate", contact.EndContactDate, DbType.DateTime);
                    command.AddInputParameter("localEndContactDate", contact.LocalEndContactDate, DbType.String);
                    command.AddInputParameter("startInterviewDate", contact.StartInterviewDate, DbType.DateTime);
                    command.AddInputParameter("localStartInterviewDate", contact.LocalStartInterviewDate, DbType.String);
                    command.AddInputParameter("endInterviewDate", contact.EndInterviewDate, DbType.DateTime);
                    command.AddInputParameter("localEndInterviewDate", contact.LocalEndInterviewDate, DbType.String);
                    command.AddInputParameter("responseCode", contact.ResponseCode, DbType.Int32);
                    command.AddInputParameter("isFinal", contact.IsFinal, DbType.Boolean);
                    
                    // The affected row count is only logged here; an insert is not checked for a
                    // count of exactly one, unlike UpdateContact.
                    var count = _retry.RetryNonQuery(command);
                    Log
                        .WithCustomProperty("SurveyId", contact.SurveyId)
                        .WithCustomProperty("ContactId", contact.ContactId)
                        .WithCustomProperty("SamplingPointId", contact.SamplingPointId)
                        .WithCustomProperty("AddressId", contact.AddressId)
                        .WithCustomProperty("Count", count)
                        .Debug("Contacts inserted");
                }
			}
		    return contact;
		}

		/// <summary>
		/// Overwrites every stored column of the row matching ContactId with the contact's current
		/// values, then returns the same instance.
		/// </summary>
		public Contact UpdateContact(Contact contact)
		{
			Ensure.ArgumentNotNull(contact, "contact");
			Ensure.ArgumentNotNullOrEmptyString(contact.ContactId, "contact.ContactId");

			using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
			{
				connection.Open();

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

					command.AddInputParameter("addressId", contact.AddressId, DbType.String);
					command.AddInputParameter("samplingPointId", contact.SamplingPointId, DbType.String);
					command.AddInputParameter("surveyId", contact.SurveyId, DbType.String);
					command.AddInputParameter("interviewerId", contact.InterviewerId, DbType.String);
					command.AddInputParameter("startContactDate", contact.StartContactDate, DbType.DateTime);
					command.AddInputParameter("localStartContactDate", contact.LocalStartContactDate, DbType.String);
					command.AddInputParameter("startContactLocation", contact.StartContactLocation?.ToString(Newtonsoft.Json.Formatting.None), DbType.String);
					command.AddInputParameter("endContactDate", contact.EndContactDate, DbType.DateTime);
					command.AddInputParameter("localEndContactDate", contact.LocalEndContactDate, DbType.String);
					command.AddInputParameter("startInterviewDate", contact.StartInterviewDate, DbType.DateTime);
					command.AddInputParameter("localStartInterviewDate", contact.LocalStartInterviewDate, DbType.String);
					command.AddInputParameter("endInterviewDate", contact.EndInterviewDate, DbType.DateTime);
					command.AddInputParameter("localEndInterviewDate", contact.LocalEndInterviewDate, DbType.String);
					command.AddInputParameter("responseCode", contact.ResponseCode, DbType.Int32);
					command.AddInputParameter("isFinal", contact.IsFinal, DbType.Boolean);
					// contactId feeds only the WHERE clause, so the id itself is never changed by
					// an update.
					command.AddInputParameter("contactId", contact.ContactId, DbType.String);

				    var count = _retry.RetryNonQuery(command);
					Log.WithCustomProperty("SurveyId", contact.SurveyId)
						.WithCustomProperty("ContactId", contact.ContactId)
						.WithCustomProperty("SamplingPointId", contact.SamplingPointId)
						.WithCustomProperty("AddressId", contact.AddressId)
						.WithCustomProperty("Count", count)
						.Debug("Contacts updated");
				    // A count other than one, for example 0 when no row has this ContactId, is
				    // logged as an error but does not throw, and the contact is still returned as
				    // if stored.
				    if (count != 1)
				    {
                        Log.WithCustomProperty("SurveyId", contact.SurveyId)
                            .WithCustomProperty("ContactId", contact.ContactId)
                            .WithCustomProperty("SamplingPointId", contact.SamplingPointId)
                            .WithCustomProperty("AddressId", contact.AddressId)
                            .WithCustomProperty("Count", count)
                            .Error("Unexpected number of contact updates");
                    }
				}
			}
		    return contact;
		}

		/// <summary>
		/// Builds the whole list eagerly, so the connection and reader are closed before the caller
		/// gets the result.
		/// </summary>
		public IEnumerable<ContactViewModel> GetContactList(string addressId, string samplingPointId, string surveyId)
		{
			Ensure.ArgumentNotNullOrEmptyString(addressId, "addressId");
			Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
			Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

			var contacts = new List<ContactViewModel>();
			using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
			{
				connection.Open();

				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandType = CommandType.Text;
					// The ResponseCodes join only matches when the survey has no rows in
					// SurveyResponseCodes; COALESCE then prefers the survey's own description. For
					// a survey with custom codes the generic table is ignored, so a code missing
					// from its custom list gets a null description; for a survey without custom
					// codes the generic description is used. Ordering by rowid descending puts the
					// latest inserted contact first.
					command.CommandText =
                        @"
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
                            rc.ResponseCode = c.ResponseCode AND
                            ((SELECT
                                COUNT(SurveyId)
                            FROM
                                SurveyResponseCodes
                            WHERE
                                SurveyId = @surveyId) = 0)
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

					command.AddInputParameter("addressId", addressId, DbType.String);
					command.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
					command.AddInputParameter("surveyId", surveyId, DbType.String);

					// Each row is mapped into a view model inside the loop; IsFinal is read by
					// column name, the other fields by ordinal.
					using (IDataReader reader = _retry.RetryReader(command))
					{
						while (reader.Read())
						{
							contacts.Add(new ContactViewModel
							{
								ContactId = reader.GetString(reader.GetOrdinal("ContactId")),
								StartContactDate = reader.GetDateTime(reader.GetOrdinal("StartContactDate")),
								ResponseCode = reader.GetNullableInt32Column(reader.GetOrdinal("ResponseCode")),
							    IsFinal = reader.GetBooleanColumn("IsFinal"),
                                ResponseCodeDescription = reader.GetStringColumn(reader.GetOrdinal("Description"))
							});
						}
					}
				}
			}
			// An address with no contacts yields an empty list, not null.
			return contacts;
        }

		/// <summary>
		/// ToList runs the lazy iterator to the end right away, so the connection closes inside
		/// this call and argument checks fail here rather than on later enumeration.
		/// </summary>
		public IEnumerable<Contact> GetContacts(string addressId, string samplingPointId, string surveyId)
		{
			return ReadContacts(addressId, samplingPointId, surveyId).ToList();
		}

		/// <summary>
		/// With LIMIT 1 and rowid descending, at most one row comes back: the most recently
		/// inserted contact, or null when there is none.
		/// </summary>
		public Contact GetLastContactForAddress(string addressId, string samplingPointId, string surveyId)
		{
			return ReadContacts(addressId, samplingPointId, surveyId, 1).SingleOrDefault();
		}

        /// <summary>
        /// Because this is an iterator, nothing here, including the argument checks, runs until the
        /// caller starts enumerating, and the connection stays open until enumeration ends or the
        /// enumerator is disposed.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "The LIMIT bit does not allow arbitrary SQL")]
        private IEnumerable<Contact> ReadContacts(string addressId, string samplingPointId, string surveyId, int? limit = null)
		{
			Ensure.ArgumentNotNullOrEmptyString(addressId, "addressId");
			Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
			Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

			using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
			{
				connection.Open();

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

					// The limit is an int, so only its digits and sign are appended to the SQL; it
					// goes after ORDER BY so the newest rows are kept. A limit of 0 returns no
					// rows.
					if (limit != null)
					{
						command.CommandText += " LIMIT " + limit.Value;
					}

					command.AddInputParameter("addressId", addressId, DbType.String);
					command.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
					command.AddInputParameter("surveyId", surveyId, DbType.String);

				    using (var reader = _retry.RetryReader(command))
				    {
				        while (reader.Read())
				        {
				            // Each contact is handed out while the reader is still open; a caller
				            // that stops early disposes the reader and connection through the
				            // using blocks.
				            yield return CreateContactFromReader(reader);
				        }
				    }
				}
			}
		}

		/// <summary>
		/// Reads columns by name, so the SELECT may list them in any order, but every name used
		/// here must be in it; the rowid selected by ReadContacts is not read. Dates that are only
		/// set later in a contact's life are read as nullable.
		/// </summary>
		internal static Contact CreateContactFromReader(IDataReader reader)
		{
			return new Contact
			{
				AddressId = reader.GetRequiredStringColumn("AddressId"),
				SamplingPointId = reader.GetRequiredStringColumn("SamplingPointId"),
				SurveyId = reader.GetRequiredStringColumn("SurveyId"),
				ContactId = reader.GetRequiredStringColumn("ContactId"),
				InterviewerId = reader.GetRequiredStringColumn("InterviewerId"),
				StartContactDate = reader.GetRequiredDateTimeColumn("StartContactDate"),
				LocalStartContactDate = reader.GetStringColumn("LocalStartContactDate"),
				StartContactLocation = reader.GetJsonColumn("StartContactLocation"),
				EndContactDate = reader.GetNullableDateTimeColumn("EndContactDate"),
				LocalEndContactDate = reader.GetStringColumn("LocalEndContactDate"),
				StartInterviewDate = reader.GetNullableDateTimeColumn("StartInterviewDate"),
				LocalStartInterviewDate = reader.GetStringColumn("LocalStartInterviewDate"),
				EndInterviewDate = reader.GetNullableDateTimeColumn("EndInterviewDate"),
				LocalEndInterviewDate = reader.GetStringColumn("LocalEndInterviewDate"),
				ResponseCode = reader.GetNullableInt32Column(reader.GetOrdinal("ResponseCode")),
				IsFinal = reader.GetBooleanColumn("IsFinal"),
			};
		}

	}
}

/*
 * Brings the local addresses and contacts of one survey sampling point in line with the server's
 * list. Each downloaded address is stamped with the survey and sampling point ids, and its
 * contacts get any missing ids. An address already stored locally only gains the contacts it
 * lacks. A new address is stored with its contacts and para data, and an interview result is
 * created, signed and marked unmodified through the cmdlet invoker. Local addresses missing from
 * the server are left as they are. Any exception ends the sync quietly and keeps whatever was
 * already stored.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using TordeRia;
using TordeRia.Logging;
using TordeRia.Utilities;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ServerData;
using Nfield.Capi.Client.Core.Repositories;

using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("SyncSamplingPointAddresses")]
	internal sealed class SyncSamplingPointAddressesCmdlet : CmdletBase<SyncSamplingPointsParameters>
	{
		private readonly ILogger _logger;
		
		private readonly ICmdletInvoker _cmdletInvoker;
		
		private readonly IClientSession _clientSession;

		private readonly IAddressesRepository _addressRepository;

		private readonly IContactsRepository _contactRepository;

		public SyncSamplingPointAddressesCmdlet(ILogger logger, ICmdletInvoker cmdletInvoker, IClientSessionProvider clientSessionProvider, IAddressesRepository addressRepository, IContactsRepository contactRepository)
		{
			Ensure.ArgumentNotNull(logger, "logger");
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
			Ensure.ArgumentNotNull(addressRepository, "addressRepository");
			Ensure.ArgumentNotNull(contactRepository, "contactRepository");

			_logger = logger.ForContext(GetType());

			_cmdletInvoker = cmdletInvoker;
			_clientSession = clientSessionProvider.CurrentSession;
			_addressRepository = addressRepository;
			_contactRepository = contactRepository;
		}

		protected override void Execute(SyncSamplingPointsParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");
			var surveyId = parameters.SurveyId;
			var samplingPointId = parameters.SamplingPointId;
			try
			{
				// The local list is fetched once, before the loop, so addresses stored during this
				// loop are not in it.
				var localAddresses = _addressRepository.GetAddresses(surveyId, samplingPointId);
				// The request path for survey S1 and sampling point SP2 is
				// "Survey/S1/SamplingPoint/SP2/ParaData/GetAddresses".
				var serverAddresses = _clientSession.DownloadData<IEnumerable<AddressData>>(
					string.Format(CultureInfo.InvariantCulture, "Survey/{0}/SamplingPoint/{1}/ParaData/GetAddresses", surveyId, samplingPointId));
				
				foreach (var serverAddress in serverAddresses)
				{
					// The ids are stamped first, so the contact loop below copies this call's
					// values into contacts.
					serverAddress.SurveyId = surveyId;
					serverAddress.SamplingPointId = samplingPointId;
					// An empty array lets StoreAddressAndContacts call Any, Last and foreach on
					// Contacts without a null check.
					if (serverAddress.Contacts == null)
					{
						// this is not nice but prevents it from crashing because it is null furhter on.
						serverAddress.Contacts = new Contact[0];
					}
					else
					{
						foreach (var contact in serverAddress.Contacts)
						{
							// Only empty ids are filled, so ids the server sent are kept.
							if (contact.SamplingPointId.IsNullOrEmpty())
							{
								contact.SamplingPointId = serverAddress.SamplingPointId;
							}

							if (contact.SurveyId.IsNullOrEmpty())
							{
								contact.SurveyId = serverAddress.SurveyId;
							}
						}
					}
					
					// If the local list holds two addresses with this id, SingleOrDefault throws,
					// and the catch below ends the whole sync.
					var localAddress = localAddresses.SingleOrDefault(a => a.AddressId == serverAddress.AddressId);

					// If the local address exists then merge contacts.
					if (localAddress != null)
					{
						MergeContacts(localAddress, serverAddress);
					}
					else
					{
						StoreAddressAndContacts(serverAddress);
					}
				}
			}
			catch
			{
				// We don't want to cascade exceptions. This simply means that addresses will be 'incomplete' because of
				// issues on the server; so skip this.
				return;
			}
		}

		/// <summary>
		/// Local contacts are looked up by the local address's ids. A server contact is stored only
		/// if its ContactId matches none of them, and existing contacts are never updated. For
		/// example, local {1,2} and server {2,3} stores only contact 3.
		/// </summary>
		private void MergeContacts(Address localAddress, AddressData serverAddress)
		{
			var localContacts = _contactRepository.GetContacts(localAddress.AddressId, localAddress.SamplingPointId, localAddress.SurveyId).ToList();
			foreach (var contact in serverAddress.Contacts)
			{
				if (localContacts.All(c => c.ContactId != contact.ContactId))
				{
					_contactRepository.StoreContact(contact, false);
				}
			}
		}

		/// <summary>
		/// Stores a server address that has no local counterpart, then its contacts and para data,
		/// and signs the result built for it.
		/// </summary>
		private void StoreAddressAndContacts(AddressData serverAddress)
		{
			// Fill local appointment dates if empty.
			if (serverAddress.AppointmentDate.HasValue && string.IsNullOrEmpty(serverAddress.LocalAppointmentDate))
			{
				serverAddress.LocalAppointmentDate = serverAddress.AppointmentDate.Value.ToLocalTimeString();
			}

			if (serverAddress.AppointmentEndDate.HasValue && string.IsNullOrEmpty(serverAddress.LocalAppointmentEndDate))
			{
				serverAddress.LocalAppointmentEndDate = serverAddress.AppointmentEndDate.Value.ToLocalTimeString();
			}

			_addressRepository.StoreAddress(serverAddress);
			// The flag is true when the address has no contacts or its last contact is not final.
			// For example, contacts ending in a final one give false.
			bool isMessageAdressContactStatusAvailable = !serverAddress.Contacts.Any() || !serverAddress.Contacts.Last().IsFinal;
			// The returned reason is reused below to sign the result and mark it unmodified.
			string reason = _cmdletInvoker.CreateResultForAddress(serverAddress, isMessageAdressContactStatusAvailable);
			
			_logger.WithCustomProperty("AddressId", serverAddress.AddressId).Debug("Added a new address");

			// Contacts are stored after the address row they belong to.
			foreach (var contact in serverAddress.Contacts)
			{
				_contactRepository.StoreContact(contact, false);
			}

			_cmdletInvoker.StoreAddressParaData(serverAddress.AddressId, serverAddress.SamplingPointId, serverAddress.SurveyId);
			_cmdletInvoker.SignInterviewResult(serverAddress.SurveyId, reason);
			_cmdletInvoker.MarkInterviewResultAsUnmodified(serverAddress.SurveyId, reason);
		}
	}
}

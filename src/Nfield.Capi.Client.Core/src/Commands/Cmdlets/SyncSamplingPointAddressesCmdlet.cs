/*
 * Pulls a sampling point's addresses from the server and merges them into local storage. Each
 * server address is stamped with the survey and sampling point ids, and contacts lacking those ids
 * inherit them. Addresses already stored locally only gain contacts whose ids are new. Unknown
 * addresses are stored with their contacts and get a new interview result, which is signed and
 * marked unmodified through the cmdlet invoker. Any exception is logged and swallowed, so a failed
 * sync keeps whatever was written before the failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.ServerData;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Utilities;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Newtonsoft.Json;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncSamplingPointAddresses")]
    internal sealed class SyncSamplingPointAddressesCmdlet : CmdletBaseAsync<SyncSamplingPointsParameters>
    {
        private readonly ILogger _logger;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IParaDataClient _paraDataClient;
        private readonly IAddressesRepository _addressRepository;
        private readonly IContactsRepository _contactRepository;

        public SyncSamplingPointAddressesCmdlet(ILogger logger, ICmdletInvoker cmdletInvoker,
            IParaDataClient paraDataClient, IAddressesRepository addressRepository, IContactsRepository contactRepository)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(paraDataClient, nameof(paraDataClient));
            Ensure.ArgumentNotNull(addressRepository, nameof(addressRepository));
            Ensure.ArgumentNotNull(contactRepository, nameof(contactRepository));

            _logger = logger.ForContext(GetType());
            _cmdletInvoker = cmdletInvoker;
            _paraDataClient = paraDataClient;
            _addressRepository = addressRepository;
            _contactRepository = contactRepository;
        }

        protected override async Task ExecuteAsync(SyncSamplingPointsParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            var surveyId = parameters.SurveyId;
            var samplingPointId = parameters.SamplingPointId;
            try
            {
                var localAddresses = _addressRepository.GetAddresses(surveyId, samplingPointId);
                var remoteAddresses = await GetAddressesFromServerAsync(surveyId, samplingPointId).ConfigureAwait(false);
                foreach (AddressData serverAddress in remoteAddresses)
                {
                    serverAddress.SurveyId = surveyId;
                    serverAddress.SamplingPointId = samplingPointId;

                    // A null contact list becomes an empty array, so the later Any, Last and
                    // foreach calls need no null checks.
                    if (serverAddress.Contacts == null)
                    {
                        serverAddress.Contacts = Array.Empty<Contact>();
                    }
                    else
                    {
                        foreach (var contact in serverAddress.Contacts)
                        {
                            // Only blank ids are filled in; a contact that already carries its own
                            // ids keeps them.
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

                    // SingleOrDefault throws if two local addresses share this id, and the catch
                    // below then ends the whole sync.
                    Address localAddress = localAddresses.SingleOrDefault(a => a.AddressId == serverAddress.AddressId);

                    // An existing address is not rewritten; only its contacts that are not yet
                    // stored are added.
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
            catch (Exception e)
            {
                // The caller sees a normal completion even when the download or a store failed;
                // only this log entry records the error.
                _logger.Error(e, $"{nameof(SyncSamplingPointAddressesCmdlet)}");
            }
        }

        private async Task<IEnumerable<AddressData>> GetAddressesFromServerAsync(string surveyId, string samplingPointId)
        {
            using (var response = await _paraDataClient.GetAddressesAsync(surveyId, samplingPointId, CancellationToken).ConfigureAwait(false))
            using (StreamReader streamReader = new StreamReader(response.Stream))
            {
                // The body is read into one string and parsed in one go; a JSON null yields a null
                // sequence, which makes the caller's loop throw into its catch.
                return JsonConvert.DeserializeObject<IEnumerable<AddressData>>(streamReader.ReadToEnd());
            }
        }

        private void MergeContacts(Address localAddress, AddressData serverAddress)
        {
            // Stored contacts are materialised once, and a server contact is stored only if no
            // stored contact has its id, e.g. stored A and B with server B and C stores only C.
            var storedContacts = _contactRepository.GetContacts(localAddress.AddressId, localAddress.SamplingPointId, localAddress.SurveyId).ToList();
            foreach (var contact in serverAddress.Contacts)
            {
                if (storedContacts.All(c => c.ContactId != contact.ContactId))
                {
                    _contactRepository.StoreContact(contact, false);
                }
            }
        }

        private void StoreAddressAndContacts(AddressData serverAddress)
        {
            // Local appointment strings are derived from the appointment dates only when the
            // server left them empty; any value it sent is kept.
            if (serverAddress.AppointmentDate.HasValue)
            {
                if (string.IsNullOrEmpty(serverAddress.LocalAppointmentDate))
                {
                    serverAddress.LocalAppointmentDate = serverAddress.AppointmentDate.Value.ToLocalTimeString();
                }
            }
            if (serverAddress.AppointmentEndDate.HasValue)
            {
                if (string.IsNullOrEmpty(serverAddress.LocalAppointmentEndDate))
                {
                    serverAddress.LocalAppointmentEndDate = serverAddress.AppointmentEndDate.Value.ToLocalTimeString();
                }
            }

            _addressRepository.StoreAddress(serverAddress);

            // True when the address has no contacts or its last contact is not final, e.g.
            // contacts ending with a final one give false; the order in which Contacts arrived
            // decides which contact is last.
            bool followsReferenceContact = !serverAddress.Contacts.Any() || !serverAddress.Contacts.Last().IsFinal;
            // The invoker builds the interview result from the address data before its contacts
            // are written.
            var interviewResult = _cmdletInvoker.CreateResultForAddress(serverAddress, followsReferenceContact);

            _logger.WithCustomProperty("AddressId", serverAddress.AddressId).Debug("Added a new address");

            foreach (var contact in serverAddress.Contacts)
            {
                _contactRepository.StoreContact(contact, false);
            }

            _cmdletInvoker.StoreAddressParaData(serverAddress.AddressId, serverAddress.SamplingPointId, serverAddress.SurveyId);

            // Signing and marking unmodified run last, after the address, its contacts and its
            // paradata are stored.
            _cmdletInvoker.SignInterviewResult(serverAddress.SurveyId, interviewResult);
            _cmdletInvoker.MarkInterviewResultAsUnmodified(serverAddress.SurveyId, interviewResult);
        }
    }
}

/*
 * Returns one address of a survey as JSON, with its contacts nested inside it. The address and its
 * contacts are looked up by the same address, sampling point and survey ids. Each is serialised by
 * the JSON converter and parsed back, so the contacts can be attached to the address as a
 * "contacts" array.
 */
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.Json;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Gets the address paradata for the specified
    /// sampleId, sampleUnitId and surveyId.
    /// </summary>
    [CmdletDefinition("GetAddressParaData")]
    internal sealed class GetAddressParaDataCmdlet : CmdletWithResultBase<JToken, GetAddressParaDataParameters>
    {
        #region Private Members

        private readonly IJsonConverter _jsonConverter;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IContactsRepository _contactsRepository;

        #endregion

        #region Ctor

        public GetAddressParaDataCmdlet(IJsonConverter jsonConverter, IAddressesRepository addressesRepository, IContactsRepository contactsRepository)
        {
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));
            Ensure.ArgumentNotNull(addressesRepository, nameof(addressesRepository));
            Ensure.ArgumentNotNull(contactsRepository, nameof(contactsRepository));

            this._jsonConverter = jsonConverter;
            this._addressesRepository = addressesRepository;
            this._contactsRepository = contactsRepository;
        }

        #endregion

        #region Methods

        protected override JToken Execute(GetAddressParaDataParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var addressId = parameters.AddressId;
            var samplingPointId = parameters.SamplingPointId;
            var surveyId = parameters.SurveyId;

            var address = _addressesRepository.GetAddress(addressId, samplingPointId, surveyId);
            // An unknown address gives null and skips the contacts lookup.
            if (address == null)
            {
                return null;
            }

            // Serialising and reparsing turns the repository object into a JObject that properties
            // can be added to.
            var addressJson = JObject.Parse(this._jsonConverter.SerializeObject(address, true));

            // contacts
            var contactsJson = new JArray();

            var contacts = _contactsRepository.GetContacts(addressId, samplingPointId, surveyId);
            // Each contact becomes its own object in the array. No contacts give an empty array,
            // not a missing property.
            foreach (var contact in contacts)
            {
                contactsJson.Add(JObject.Parse(this._jsonConverter.SerializeObject(contact, true)));
            }

            // Overwrites any "contacts" property the serialised address already had. For an
            // address with two contacts, the result ends with "contacts": [ {...}, {...} ].
            addressJson["contacts"] = contactsJson;

            return addressJson;
        }

        #endregion
    }
}

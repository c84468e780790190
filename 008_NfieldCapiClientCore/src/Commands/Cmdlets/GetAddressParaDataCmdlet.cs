/*
 * Builds a JSON document for one address, found by address, sampling point and survey IDs. The
 * address is serialized through the JSON converter and parsed into a JObject, then given a
 * contacts array holding each of its contacts from the contacts repository, serialized the same
 * way. A missing address yields null, and the contacts repository is then not queried.
 */
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.Json;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetAddressParaData")]
    internal sealed class GetAddressParaDataCmdlet : CmdletWithResultBase<JToken, GetAddressParaDataParameters>
    {
        private readonly IJsonConverter _jsonConverter;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IContactsRepository _contactsRepository;

        public GetAddressParaDataCmdlet(IJsonConverter jsonConverter, IAddressesRepository addressesRepository, IContactsRepository contactsRepository)
        {
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");

            this._jsonConverter = jsonConverter;
            this._addressesRepository = addressesRepository;
            this._contactsRepository = contactsRepository;
        }

        protected override JToken Execute(GetAddressParaDataParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            string addressId = parameters.AddressId;
            string samplingPointId = parameters.SamplingPointId;
            string surveyId = parameters.SurveyId;

            Address address = this._addressesRepository.GetAddress(addressId, samplingPointId, surveyId);

            if (address == null)
            {
                return null;
            }

            JObject jObject = JObject.Parse(this._jsonConverter.SerializeObject(address, true));

            // The array is attached even when the repository returns no contacts, so callers see
            // an empty contacts list rather than a missing property; an address with two contacts
            // gets two objects, in repository order.
            JArray contactsJArray = new JArray();

            foreach (var c in this._contactsRepository.GetContacts(addressId, samplingPointId, surveyId))
            {
                contactsJArray.Add(JObject.Parse(this._jsonConverter.SerializeObject(c, true)));
            }

            jObject["contacts"] = contactsJArray;   // we know that there is not a clashing property name 

            return jObject;
        }
    }
}

/*
 * Saves the details text of an address. An identifier that carries an address id updates that
 * address in place. A missing id creates a new address with a fresh GUID id for the given survey
 * and sampling point. A new address also gets an interview result and address para data, and that
 * result is signed. The boolean return is true for an update and false for a creation.
 */
namespace Nfield.Capi.Client.Core.Business
{
    using System;

    using Nfield.Capi.Client.Core.Business.Models;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.Commands.Cmdlets;
    using Nfield.Capi.Client.Core.Repositories;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.Models;

    [Binding(typeof(ISaveAddressFunction), Behavior = BindingBehavior.MultiInstance)]
    public class SaveAddressFunction : ISaveAddressFunction
    {
        #region Fields

        private readonly ICmdletInvoker _cmdletInvoker;

        private readonly IAddressesRepository _addressesRepository;
        private readonly IInterviewResultsRepository _interviewResults;

        #endregion

        #region Constructors and Destructors

        public SaveAddressFunction(
            IAddressesRepository addressesRepository,
            ICmdletInvoker cmdletInvoker,
            IInterviewResultsRepository interviewResults)
        {
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(interviewResults, "interviewResults");
            this._addressesRepository = addressesRepository;
            this._cmdletInvoker = cmdletInvoker;
            this._interviewResults = interviewResults;
        }

        #endregion

        #region Public Methods and Operators

        public bool Execute(AddressIdentifier identifier, string addressDetails)
        {
            // A null identifier and a null AddressId both fall through to the creation path. In
            // the first case the null-conditional reads below leave the survey and sampling point
            // ids null.
            if (identifier?.AddressId != null)
            {
                var address = this._addressesRepository.GetAddress(
                    identifier.AddressId,
                    identifier.SamplingPointId,
                    identifier.SurveyId);
                    address.Details = addressDetails;
                this._addressesRepository.UpdateAddress(address);
                return true;
            }

            // Example: an identifier with SurveyId "S1", SamplingPointId "P1" and no AddressId
            // gives an address with those two ids, a random GUID string as AddressId, and
            // AddedDate set to the current UTC time.
            var newAddress = new Address
            {
                AddressId = Guid.NewGuid().ToString(),
                SurveyId = identifier?.SurveyId,
                SamplingPointId = identifier?.SamplingPointId,
                Details = addressDetails,
                AddedDate = DateTime.UtcNow
            };
            this._addressesRepository.StoreAddress(newAddress);
            // The result has to exist before FindResultByAddressId below, which looks it up by the
            // same three ids to get its interview id.
            this._cmdletInvoker.CreateResultForAddress(newAddress, true);

            // Store para data with new address since automatic addresses para data only stores when it sync addresses from webservice.
            var interviewResult = this._interviewResults.FindResultByAddressId(newAddress.AddressId, newAddress.SamplingPointId,
                newAddress.SurveyId);
            this._cmdletInvoker.StoreAddressParaData(newAddress.AddressId, newAddress.SamplingPointId,
                newAddress.SurveyId);

            // The interview id comes from the result created above for this new address.
            this._cmdletInvoker.SignInterviewResult(newAddress.SurveyId, interviewResult.InterviewId);
            return false;
        }

        #endregion
    }
}

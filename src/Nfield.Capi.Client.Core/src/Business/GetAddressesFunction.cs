/*
 * Builds the address list for the current user's survey and sampling point. The survey type
 * setting decides whether each item is created as CAWI/CATI. The addresses repository receives
 * CalculateCanResume as a callback that checks an address for stored resume data. Each resulting
 * item is then filled with its contacts, and all of this happens inside Execute.
 */
using System;
using System.Collections.Generic;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.Nfield;
using TordeRia.Nfield.Core.Shared;
using Serilog;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IGetAddressesFunction), Behavior = BindingBehavior.Singleton)]
    public class GetAddressesFunction : IGetAddressesFunction
    {
        private readonly ILogger _logger;
        private readonly IContactsRepository _contactsRepository;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ICurrentUser _currentUser;
        private readonly ISurveySettingsRepository _surveySettingsRepository;

        public GetAddressesFunction(ILogger logger, IAddressesRepository addressesRepository, IContactsRepository contactsRepository, IInterviewResultsRepository interviewResultsRepository, ICurrentUser currentUser, ISurveySettingsRepository surveySettingsRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");

            _logger = logger.ForContext(GetType());
            _contactsRepository = contactsRepository;
            _addressesRepository = addressesRepository;
            _interviewResultsRepository = interviewResultsRepository;
            _currentUser = currentUser;
            _surveySettingsRepository = surveySettingsRepository;
        }

        public IEnumerable<AddressItem> Execute()
        {
            _logger.Debug("Execute GetAddressesFunction");

            var surveyType = GetSurveyType();

            // Only the OnlineBasic survey type counts as CAWI/CATI here. Basic and every other
            // type do not.
            var isCawiCati = surveyType == SurveyType.OnlineBasic;

            var addressItemList = new List<AddressItem>();

            // CalculateCanResume is passed as a method group, and the repository calls it with
            // address, sampling point and survey ids.
            var addresses = _addressesRepository.GetAddressesForSamplingPoint(_currentUser.SurveyId, _currentUser.SamplingPointId, CalculateCanResume);

            foreach (var address in addresses)
            {
                addressItemList.Add(new AddressItem(address, isCawiCati));
            }

            // Contacts are loaded in a second pass, with one repository call per address.
            foreach (var addressItem in addressItemList)
            {
                addressItem.Contacts = _contactsRepository.GetContactList(addressItem.AddressId, addressItem.SamplingPointId, addressItem.SurveyId);
            }

            return addressItemList;
        }

        /// <summary>
        /// True only when a result exists for the address and it holds resume data. A missing
        /// result gives false rather than an exception.
        /// </summary>
        internal bool CalculateCanResume(string addressId, string samplingPointId, string surveyId)
        {
            var results = _interviewResultsRepository.FindResultByAddressId(addressId, samplingPointId, surveyId);
            return results?.ResumeData != null;
        }

        private SurveyType GetSurveyType()
        {
            var item = _surveySettingsRepository.GetSurveySetting(_currentUser.SurveyId, SurveySettingDefinition.SurveyType);

            var surveyType = item.Value;

            // A null or empty setting value falls back to Basic. Any other value must match a
            // SurveyType name as Enum.Parse accepts it (case-sensitive, or a numeric string), or
            // Parse throws.
            return string.IsNullOrEmpty(surveyType) ? SurveyType.Basic : (SurveyType)Enum.Parse(typeof(SurveyType), surveyType);
        }
    }
}

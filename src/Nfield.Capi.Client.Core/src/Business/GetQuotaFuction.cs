/*
 * Builds the quota for the current user's context. When a sampling point is selected, it uses that
 * sampling point's quota; otherwise it uses the whole survey's quota. When an address is also
 * selected and has sample data, that data pre-selects cells on the sampling point's quota before
 * the item is built. Execute takes no arguments, so its result depends entirely on what was set on
 * the current user beforehand.
 */
namespace Nfield.Capi.Client.Core.Business
{
    using System;
    using System.Linq;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using Models;
    using ClientData;
    using Repositories;
    using Newtonsoft.Json;
    using Serilog;
    using Utilities;

    /// <summary>
    /// Registered as transient, so each resolve yields a new instance; the class keeps no state
    /// beyond its injected dependencies.
    /// </summary>
    [Binding(typeof(IGetQuotaFuction), Behavior = BindingBehavior.Transient)]
    public class GetQuotaFuction : IGetQuotaFuction
    {
        private readonly ILogger _logger;
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly IQuotaItemFactory _quotaItemFactory;
        private readonly ICurrentUser _currentUser;
        private readonly IAddressesRepository _addressesRepository;

        public GetQuotaFuction(
            ILogger logger,
            ISurveysRepository surveysRepository,
            ISamplingPointsRepository samplingPointsRepository,
            IQuotaItemFactory quotaItemFactory,
            ICurrentUser currentUser,
            IAddressesRepository addressesRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(quotaItemFactory, "quotaItemFactory");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");

            // The logger is tagged with the runtime type so that its entries can be traced to this
            // class.
            _logger = logger.ForContext(GetType());
            _surveysRepository = surveysRepository;
            _samplingPointsRepository = samplingPointsRepository;
            _quotaItemFactory = quotaItemFactory;
            _currentUser = currentUser;
            _addressesRepository = addressesRepository;
        }

        /// <summary>
        /// Returns null rather than throwing: any exception raised while loading or building the
        /// quota is logged and swallowed, so callers must handle a null result.
        /// </summary>
        public QuotaItem Execute()
        {
            try
            {
                // A selected sampling point takes priority over the survey-level quota.
                if (_currentUser.SamplingPointId != null)
                {
                    var samplingPoint =
                        _samplingPointsRepository.FindSamplingPoint(_currentUser.SurveyId,
                            _currentUser.SamplingPointId);

                    // Address pre-selection is applied only inside a sampling point; an address id
                    // without a sampling point id is ignored.
                    if (_currentUser.AddressId != null)
                    {
                        var addressSampleData =
                            _addressesRepository.GetAddressSampleData(_currentUser.AddressId,
                                _currentUser.SamplingPointId, _currentUser.SurveyId);
                        // Null or empty sample data skips pre-selection and leaves the quota as
                        // loaded.
                        if (addressSampleData != null && addressSampleData.Any())
                        {
                            // Runs before CreateQuotaItem so that any changes PreSelectQuota makes
                            // to the sampling point's quota object are seen by the factory.
                            QuotaUtils.PreSelectQuota(samplingPoint.Quota, addressSampleData.ToList());
                        }
                    }

                    return _quotaItemFactory.CreateQuotaItem(samplingPoint);
                }

                var survey = _surveysRepository.FindSurvey(_currentUser.SurveyId);
                // The survey is serialized to JSON for this message on every call, because the
                // string is built before Debug decides whether to write it.
                _logger.Debug("GetSurveyQuotaFuction - Survey: " + JsonConvert.SerializeObject(survey));
                return _quotaItemFactory.CreateQuotaItem(survey);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetQuotaFuction exception");
            }

            return null;
        }
    }
}

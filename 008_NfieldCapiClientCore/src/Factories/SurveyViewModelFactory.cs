/*
 * Builds the survey list view model for a survey, choosing the construction by survey type. Basic
 * surveys take their totals from the work package JSON. Advanced and EuroBarometer surveys sum the
 * quotas of their sampling points, and EuroBarometer also gets an aggregated appointment. Each
 * path formats the same localized "to do of target" status string.
 */
using System;
using System.Globalization;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Factories
{
    [Binding(typeof(ISurveyViewModelFactory), Behavior = BindingBehavior.Singleton)]
    public class SurveyViewModelFactory : ISurveyViewModelFactory
    {
        private readonly ILocalizer _localizer;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly IAddressesRepository _addressesRepository;

        public SurveyViewModelFactory(ILocalizer localizer, ISamplingPointsRepository samplingPointsRepository, IAddressesRepository addressesRepository)
        {
            Ensure.ArgumentNotNull(localizer, "localizer");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");

            _localizer = localizer;
            _samplingPointsRepository = samplingPointsRepository;
            _addressesRepository = addressesRepository;
        }

        public SurveyViewModel CreateSurveyViewModel(Survey surveyData)
        {
            Ensure.ArgumentNotNull(surveyData, "surveyData");

            // Any survey type without a case here throws InvalidOperationException.
            switch (surveyData.SurveyType())
            {
                case SurveyType.Basic:
                    return CreateModelForBasicSurvey(surveyData);
                case SurveyType.Advanced:
                    return CreateModelForAdvancedSurvey(surveyData);
                case SurveyType.EuroBarometer:
                    return CreateModelForJalmetecSurvey(surveyData);
                default:
                    throw new InvalidOperationException("Unexpected survey type");
            }
        }

        private SurveyViewModel CreateModelForBasicSurvey(Survey surveyData)
        {
            var model = new SurveyViewModel()
            {
                SurveyId = surveyData.SurveyId,
                SurveyName = surveyData.SurveyName
            };

            // Without a work package, the model has only its id and name, and its totals and
            // status keep their defaults.
            if (!string.IsNullOrEmpty(surveyData.WorkPackage))
            {
                var workPackageData = JObject.Parse(surveyData.WorkPackage);

                // 'successfulCount' may be null
                var successfulCount = 0;
                var successfulCountToken = workPackageData["successfulCount"];
                if (successfulCountToken != null)
                {
                    successfulCount = (int)successfulCountToken;
                }

                model.TotalTarget = workPackageData["target"].Value<int>();
                // The remaining count is clamped at zero. For example, a target of 50 with 60
                // successes gives a TotalToDo of 0, not -10.
                model.TotalToDo = Math.Max(0, model.TotalTarget - successfulCount);
                model.WorkPackageStatus = CreateWorkPackageStatus(model);
            }

            return model;
        }

        private SurveyViewModel CreateModelForAdvancedSurvey(Survey surveyData)
        {
            return CreateModelWithWorkPackageAndSamplingPoints(surveyData);
        }

        private SurveyViewModel CreateModelForJalmetecSurvey(Survey surveyData)
        {
            var model = CreateModelWithWorkPackageAndSamplingPoints(surveyData);
            model.AggregatedAppointment = _addressesRepository.GetAppointmentForSurvey(surveyData.SurveyId);
            return model;
        }

        private SurveyViewModel CreateModelWithWorkPackageAndSamplingPoints(Survey surveyData)
        {
            var samplingPoints = _samplingPointsRepository.GetSamplingPoints(surveyData.SurveyId);
            var model = new SurveyViewModel()
            {
                SurveyId = surveyData.SurveyId,
                SurveyName = surveyData.SurveyName
            };

            int totalTarget = 0;
            int totalAchieved = 0;

            foreach (var samplingPoint in samplingPoints)
            {
                // Sampling points without a target are left out of both sums, so their successes
                // do not reduce TotalToDo. For example, points (target 10, 4 done), (no target, 3
                // done) and (target 5, 6 done) give a target of 15, an achieved count of 10 and a
                // TotalToDo of 5.
                if (samplingPoint.Quota.Target != null)
                {
                    totalAchieved += samplingPoint.Quota.SuccessfulCount;
                    totalTarget += samplingPoint.Quota.Target.Value;
                }
            }

            model.TotalTarget = totalTarget;
            model.TotalToDo = Math.Max(0, totalTarget - totalAchieved);
            model.WorkPackageStatus = CreateWorkPackageStatus(model);
            return model;
        }

        private string CreateWorkPackageStatus(SurveyViewModel model)
        {
            // TotalToDo is format argument 0 and TotalTarget is argument 1. Invariant culture
            // keeps number formatting the same across locales.
            return string.Format(CultureInfo.InvariantCulture, _localizer.GetLocalizedString("pages.survey-list.completes-and-target"), model.TotalToDo, model.TotalTarget);
        }
    }
}

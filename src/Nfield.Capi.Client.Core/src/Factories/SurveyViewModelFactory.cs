/*
 * Builds the SurveyViewModel summaries shown in the survey list, each with a total target, a
 * remaining count and a localized status string. Basic surveys take their numbers from the JSON
 * work package stored on the survey. Advanced and both EuroBarometer types instead sum the quotas
 * of the survey's sampling points, and the EuroBarometer types also attach an aggregated
 * appointment from the addresses repository. The status text is formatted from TotalToDo and
 * TotalTarget, so it is built only after both have been set.
 */
using System;
using System.Globalization;
using System.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Factories
{
    [Binding(typeof (ISurveyViewModelFactory), Behavior = BindingBehavior.Singleton)]
    public class SurveyViewModelFactory : ISurveyViewModelFactory
    {
        private readonly ILocalizer _localizer;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly IAddressesRepository _addressesRepository;

        public SurveyViewModelFactory(ILocalizer localizer, ISamplingPointsRepository samplingPointsRepository, IAddressesRepository addressesRepository)
        {
            Ensure.ArgumentNotNull(localizer, nameof(localizer));
            Ensure.ArgumentNotNull(samplingPointsRepository, nameof(samplingPointsRepository));
            Ensure.ArgumentNotNull(addressesRepository, nameof(addressesRepository));

            _localizer = localizer;
            _samplingPointsRepository = samplingPointsRepository;
            _addressesRepository = addressesRepository;
        }

        public SurveyViewModel CreateSurveyViewModel(Survey surveyData)
        {
            Ensure.ArgumentNotNull(surveyData, nameof(surveyData));

            // Any survey type outside these four throws InvalidOperationException.
            switch (surveyData.SurveyType)
            {
                case SurveyType.Basic:
                    return CreateModelForBasicSurvey(surveyData);
                case SurveyType.Advanced:
                    return CreateModelForAdvancedSurvey(surveyData);
                case SurveyType.EuroBarometer:
                    return CreateModelForEurobarometerSurvey(surveyData);
                case SurveyType.EuroBarometerAdvanced:
                    return CreateModelForEuroBarometerAdvancedSurvey(surveyData);
                default:
                    throw new InvalidOperationException("Unexpected survey type");
            }
        }

        private SurveyViewModel CreateModelForBasicSurvey(Survey surveyData)
        {
            var model = new SurveyViewModel
                        {
                            SurveyId = surveyData.SurveyId,
                            SurveyName = surveyData.SurveyName,
                            SurveyType = surveyData.SurveyType
                        };

            // A null or empty work package leaves TotalTarget, TotalToDo and WorkPackageStatus at
            // their defaults.
            if (!string.IsNullOrEmpty(surveyData.WorkPackage))
            {
                var workPackage = JObject.Parse(surveyData.WorkPackage);
                var successfulCount = 0;
                // A missing successfulCount counts as zero successes.
                var sc = workPackage["successfulCount"];
                if (sc != null)
                {
                    successfulCount = (int) sc;
                }

                var target = workPackage["target"];
                // The target is read only when the token exists and its text is non-empty, so a
                // missing or blank target leaves TotalTarget at its default.
                if (!string.IsNullOrEmpty(target?.ToString()))
                {
                    model.TotalTarget = target.Value<int>();
                }

                // Clamped at zero: a target of 10 with 12 successes gives 0, not -2, while a
                // target of 10 with 4 successes gives 6.
                model.TotalToDo = Math.Max(0, model.TotalTarget - successfulCount);

                model.WorkPackageStatus = CreateWorkPackageStatus(model);
            }
            return model;
        }

        private SurveyViewModel CreateModelForAdvancedSurvey(Survey surveyData)
        {
            return CreateModelWithWorkPackageAndSamplingPoints(surveyData);
        }

        /// <summary>
        /// EuroBarometer surveys reuse the EuroBarometerAdvanced path and get identical models.
        /// </summary>
        private SurveyViewModel CreateModelForEurobarometerSurvey(Survey surveyData)
        {
            return CreateModelForEuroBarometerAdvancedSurvey(surveyData);
        }

        private SurveyViewModel CreateModelForEuroBarometerAdvancedSurvey(Survey surveyData)
        {
                var model = CreateModelWithWorkPackageAndSamplingPoints(surveyData);
                // Only the EuroBarometer types add the survey-wide aggregated appointment on top
                // of the shared totals.
                model.AggregatedAppointment = _addressesRepository.GetAppointmentForSurvey(surveyData.SurveyId);
                return model;
        }

        /// <summary>
        /// Shared by Advanced and both EuroBarometer types: it sums the sampling-point quotas into
        /// survey totals, then builds the status text from them.
        /// </summary>
        private SurveyViewModel CreateModelWithWorkPackageAndSamplingPoints(Survey surveyData)
        {
            var samplingPoints = _samplingPointsRepository.GetSamplingPoints(surveyData.SurveyId);

            var model = new SurveyViewModel
                        {
                            SurveyId = surveyData.SurveyId,
                            SurveyName = surveyData.SurveyName,
                            SurveyType = surveyData.SurveyType
                        };

            var totalTarget = 0;
            var totalSuccessfulCount = 0;
            foreach (var samplingPoint in samplingPoints)
            {
                // Points with no target or a target of zero are skipped entirely, so their
                // successes are not counted either. Clamping happens only on the totals, so one
                // point's surplus offsets another's shortfall: points (target 5, done 7) and
                // (target 4, done 0) give target 9, successes 7, to-do 2.
                if (samplingPoint.Quota.Target.HasValue && samplingPoint.Quota.Target.Value != 0)
                {
                    totalSuccessfulCount += samplingPoint.Quota.SuccessfulCount;
                    totalTarget += samplingPoint.Quota.Target.Value; 
                }
            }

            model.TotalTarget = totalTarget;
            model.TotalToDo = Math.Max(0, totalTarget - totalSuccessfulCount);

            model.WorkPackageStatus = CreateWorkPackageStatus(model);

            return model;
        }

        /// <summary>
        /// Format argument {0} receives TotalToDo and {1} receives TotalTarget, and the numbers are
        /// formatted with the invariant culture whatever the localized text.
        /// </summary>
        private string CreateWorkPackageStatus(SurveyViewModel model)
        {
            return string.Format(CultureInfo.InvariantCulture, 
                _localizer.GetLocalizedString("pages.survey-list.completes-and-target"),
                model.TotalToDo,
                model.TotalTarget);
        }
    }
}

/*
 * Builds the SurveyDetailsViewModel for one survey. For Basic surveys the to-do count comes from
 * the survey's own work package JSON. Advanced and EuroBarometer surveys share one path: it adds
 * up the quota targets and successful counts over the sampling points in the repository, and asks
 * the path provider and file helper whether an instructions file exists. After the type-specific
 * part, CreateSurveyDetailsViewModel copies the interview counters as invariant-culture strings.
 * It then reads two settings from the survey: the quota target type and the automatic
 * synchronization flag.
 */
namespace Nfield.Capi.Client.Core.Factories
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield;

    using Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Model;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Utilities;

    [Binding(typeof(ISurveyDetailsViewModelFactory), Behavior = BindingBehavior.Transient)]
    public class SurveyDetailsViewModelFactory : ISurveyDetailsViewModelFactory
    {
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        /// <summary>
        /// Not null-checked in the constructor; it is used only by the Advanced and EuroBarometer
        /// path.
        /// </summary>
        private readonly IPathProvider _pathProvider;
        private readonly IFileHelper _fileHelper;

        public SurveyDetailsViewModelFactory(ISamplingPointsRepository samplingPointsRepository, IPathProvider pathProvider, IFileHelper fileHelper)
        {
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(fileHelper, "fileHelper");

            this._samplingPointsRepository = samplingPointsRepository;
            this._pathProvider = pathProvider;
            this._fileHelper = fileHelper;
        }

        public SurveyDetailsViewModel CreateSurveyDetailsViewModel(Survey surveyData)
        {
            Ensure.ArgumentNotNull(surveyData, "surveyData");

            // Stays an empty model for survey types not listed in the switch; the counters and
            // settings below are still filled in.
            var result = new SurveyDetailsViewModel();

            switch (surveyData.SurveyType)
            {
                case SurveyType.Basic:
                    result = CreateModelForBasicSurvey(surveyData);
                    break;
                case SurveyType.Advanced:
                    result = this.CreateModelForAdvancedSurvey(surveyData);
                    break;
                case SurveyType.EuroBarometer:
                    result = this.CreateModelForJalmetecSurvey(surveyData);
                    break;
            }

            result.SuccessfulInterviews = surveyData.SuccessfulCount.ToString(CultureInfo.InvariantCulture);
            result.DroppedOutInterviews = surveyData.DroppedOutInterviews.ToString(CultureInfo.InvariantCulture);
            // The screen-out figure is taken from UnsuccessfulCount.
            result.ScreenOutInterviews = surveyData.UnsuccessfulCount.ToString(CultureInfo.InvariantCulture);
            result.TestInterviews = surveyData.TestInterviews.ToString(CultureInfo.InvariantCulture);

            // The setting name is matched ignoring case. SingleOrDefault throws
            // InvalidOperationException if two settings match.
            var quotaTargetTypeSurveySetting = surveyData.Settings.SingleOrDefault(
                setting =>
                setting.Setting.Equals(SurveySettingDefinition.QuotaTargetType, StringComparison.OrdinalIgnoreCase));

            // When the setting is absent, QuotaTargetType keeps its default value from the model.
            if (quotaTargetTypeSurveySetting != null)
            {
                result.QuotaTargetType = quotaTargetTypeSurveySetting.Value;
            }

            var automaticSynchronizationSetting = surveyData.Settings.SingleOrDefault(
                setting =>
                setting.Setting.Equals(SurveySettingDefinition.SurveyAutomaticSynchronization, StringComparison.OrdinalIgnoreCase));

            // by default automatic synchronization is disabled
            result.AutomaticSynchronization = false;
            bool automaticSynchronization;
            // bool.TryParse accepts only "true" or "false", in any case and with surrounding
            // whitespace. Any other value leaves the flag false.
            if (automaticSynchronizationSetting != null && bool.TryParse(automaticSynchronizationSetting.Value, out automaticSynchronization))
            {
                result.AutomaticSynchronization = automaticSynchronization;
            }

            return result;
        }

        private static SurveyDetailsViewModel CreateModelForBasicSurvey(Survey surveyData)
        {
            // Basic surveys never check for an instructions file; the flag is always false for
            // them.
            var model = new SurveyDetailsViewModel
                {
                    SurveyId = surveyData.SurveyId,
                    SurveyName = surveyData.SurveyName,
                    HasWorkPackage =
                        !string.IsNullOrEmpty(surveyData.WorkPackage),
                    InstructionsPdfExists = false,
                    IsLastSyncSuccessful = surveyData.IsLastSyncSuccessful
                };

            if (model.HasWorkPackage)
            {
                // Only reached when the work package string is not empty. JObject.Parse throws if
                // that string is not a JSON object.
                var workPackage = JObject.Parse(surveyData.WorkPackage);

                var successfulCount = 0;
                // A work package without "successfulCount" counts as zero successes.
                var successfulCountToken = workPackage["successfulCount"];
                if (successfulCountToken != null)
                {
                    successfulCount = (int)successfulCountToken;
                }

                var todoCount = Math.Max(0, workPackage["target"].Value<int>() - successfulCount);
                model.ToDo = string.Format(CultureInfo.InvariantCulture, "{0}", todoCount);
                model.WorkPackageDescription = surveyData.WorkPackageDescription;
                model.WorkPackage = surveyData.WorkPackage;
            }
            else
            {
                // A null description is replaced with an empty string.
                model.WorkPackageDescription = string.IsNullOrEmpty(surveyData.WorkPackageDescription)
                                                   ? string.Empty
                                                   : surveyData.WorkPackageDescription;
            }

            return model;
        }

        private SurveyDetailsViewModel CreateModelForAdvancedSurvey(Survey surveyData)
        {
            return this.CreateModelWithWorkPackageAndSamplingPoints(surveyData);
        }

        private SurveyDetailsViewModel CreateModelForJalmetecSurvey(Survey surveyData)
        {
            return this.CreateModelWithWorkPackageAndSamplingPoints(surveyData);
        }

        private SurveyDetailsViewModel CreateModelWithWorkPackageAndSamplingPoints(Survey surveyData)
        {
            var samplingPoints = this._samplingPointsRepository.GetSamplingPoints(surveyData.SurveyId);

            // HasWorkPackage is set to true here even when the survey has no sampling points.
            var model = new SurveyDetailsViewModel
                {
                    SurveyId = surveyData.SurveyId,
                    SurveyName = surveyData.SurveyName,
                    WorkPackageDescription = string.IsNullOrEmpty(surveyData.WorkPackageDescription) ? string.Empty : surveyData.WorkPackageDescription,
                    HasWorkPackage = true,
                    InstructionsPdfExists = surveyData.CheckIfInstructionsFileExists(this._pathProvider, this._fileHelper),
                    IsLastSyncSuccessful = surveyData.IsLastSyncSuccessful
                };

            var target = 0;
            var successfulCount = 0;
            // A point with a null target is skipped entirely, successes included. The clamp
            // applies only to the totals, so extra successes at one point reduce the remainder at
            // others. For example, A (target 10, 4 done), B (no target, 3 done) and C (target 5, 7
            // done) give 15 − 11 = 4. With no sampling points the result is "0".
            foreach (var samplingPoint in samplingPoints)
            {
                if (samplingPoint.Quota.Target != null)
                {
                    successfulCount += samplingPoint.Quota.SuccessfulCount;
                    target += samplingPoint.Quota.Target.Value;
                }
            }

            var todoCount = Math.Max(0, target - successfulCount);

            model.ToDo = string.Format(CultureInfo.InvariantCulture, "{0}", todoCount);
            return model;
        }
    }
}

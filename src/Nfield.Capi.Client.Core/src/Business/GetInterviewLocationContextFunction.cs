/*
 * Builds the location context for the current interview. The survey and interview ids come from
 * the current-interview repository, the required accuracy and wait time from the survey settings,
 * and the recorded latitude, longitude, accuracy and geolocation flag from the LocationInfo
 * paradata. Any failure while reading settings or paradata is logged, and the partly filled result
 * is still returned. So the ids are always set, but the other fields may keep their defaults.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Extensions;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Linq;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IGetInterviewLocationContextFunction), Behavior = BindingBehavior.Singleton)]
    public class GetInterviewLocationContextFunction : IGetInterviewLocationContextFunction
    {
        private readonly ILogger _logger;
        private readonly ISurveyParaDataRepository _surveyParaDataRepository;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly ISurveySettingsRepository _surveySettingsRepository;

        public GetInterviewLocationContextFunction(ILogger logger, ISurveyParaDataRepository surveyParaDataRepository, ICurrentInterviewRepository currentInterviewRepository, ISurveySettingsRepository surveySettingsRepository)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(surveyParaDataRepository, nameof(surveyParaDataRepository));
            Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
            Ensure.ArgumentNotNull(surveySettingsRepository, nameof(surveySettingsRepository));

            _logger = logger;
            _surveyParaDataRepository = surveyParaDataRepository;
            _currentInterviewRepository = currentInterviewRepository;
            _surveySettingsRepository = surveySettingsRepository;
        }

        public InterviewLocationContext Execute()
        {
            var result = new InterviewLocationContext()
            {
                SurveyId = _currentInterviewRepository.SurveyId,
                InterviewId = _currentInterviewRepository.InterviewId
            };

            try
            {
                // Get settings for the Survey
                var settings = _surveySettingsRepository.GetSurveySettings(_currentInterviewRepository.SurveyId).ToList();

                // Get required accuracy and wait time from settings
                var requiredAccuracy = (double?)settings.GetSettingValue<double>(SurveySettingDefinition.SurveyLocationAccuracy);
                // Both settings are cast to nullable so that a zero value can be replaced by null
                // below.
                var waitTime = (int?)settings.GetSettingValue<int>(SurveySettingDefinition.SurveyLocationWaitTime);

                // A setting of 0 is treated as unset. For example, an accuracy of 0 gives a null
                // RequiredAccuracy, while 25 stays 25.
                requiredAccuracy = (requiredAccuracy == 0) ? null : requiredAccuracy;
                waitTime = (waitTime == 0) ? null : waitTime;

                result.RequiredAccuracy = requiredAccuracy;
                result.LocationWaitSeconds = waitTime;

                // SingleOrDefault gives null when there is no LocationInfo entry and throws when
                // there are several, which lands in the catch.
                var paraData = _surveyParaDataRepository.GetParaData(_currentInterviewRepository.SurveyId, _currentInterviewRepository.InterviewId)
                    .SingleOrDefault(p => p.ParaDataType == "LocationInfo")?.Value;

                // The null-conditional reads yield null coordinates when the paradata is absent or
                // lacks a key.
                var latitude = (double?)paraData?["latitude"];
                var longitude = (double?)paraData?["longitude"];
                var accuracy = (double?)paraData?["accuracy"];
                // This read has no null check. A missing paradata entry or key throws here, after
                // the settings were assigned but before any coordinate is copied into the result.
                var isGeolocationEnabled = (bool)paraData["IsGeolocationEnabled"];

                result.Latitude = latitude;
                result.Longitude = longitude;
                result.CurrentAccuracy = accuracy;
                result.IsGeolocationEnabled = isGeolocationEnabled;
            }
            catch (Exception ex)
            {
                // Only the message text is logged, and the exception object itself is not passed
                // to the logger.
                _logger.Error("Couldn't retrieve the LocationContext", ex.Message);
            }

            return result;
        }
    }
}

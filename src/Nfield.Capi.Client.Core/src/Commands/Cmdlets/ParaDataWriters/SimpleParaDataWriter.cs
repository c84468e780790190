/*
 * Writes a set of single-value para-data lines for an interview, one repository call per value. It
 * loads the survey and the interview result. It adds sampling point and address lines only when
 * the survey type has those features. It then writes interviewer, end reason, end time, time zone,
 * locale, test flag, survey ETag, device id and survey version lines on every call. Address
 * details come from ICmdletInvoker.GetAddressParaData.
 */
using System;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    [Binding(typeof(IParaDataWriter), AllowMultipleBindings = true)]
    internal sealed class SimpleParaDataWriter : ParaDataWriterBase
    {
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ISettingsManager _settingsManager;
        private readonly ICmdletInvoker _cmdletInvoker;

        public SimpleParaDataWriter(
            ISurveyParaDataRepository paraDataRepository,
            ISurveysRepository surveysRepository,
            IInterviewResultsRepository interviewResultsRepository,
            ISettingsManager settingsManager,
            ICmdletInvoker cmdletInvoker)
            : base(paraDataRepository)
        {
            Ensure.ArgumentNotNull(surveysRepository, nameof(surveysRepository));
            Ensure.ArgumentNotNull(interviewResultsRepository, nameof(interviewResultsRepository));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            _surveysRepository = surveysRepository;
            _interviewResultsRepository = interviewResultsRepository;
            _settingsManager = settingsManager;
            _cmdletInvoker = cmdletInvoker;
        }

        public override void WriteParaData(string surveyId, string interviewId)
        {
            var survey = _surveysRepository.FindSurvey(surveyId);
            var interviewResult = _interviewResultsRepository.FindResultByInterviewId(interviewId);

            // The SamplingPoints and Addresses features are checked independently, so a survey can
            // get either line, both or neither.
            if (survey.SurveyType.HasFeatures(SurveyFeatures.SamplingPoints))
            {
                WriteParaDataLine(surveyId, interviewId, "SamplingPointId", interviewResult.SamplingPointId);
            }

            if (survey.SurveyType.HasFeatures(SurveyFeatures.Addresses))
            {
                WriteParaDataLine(surveyId, interviewId, "AddressId", interviewResult.AddressId);
                // The AddressId line is written even when the id is blank. Only the address lookup
                // is skipped for null or whitespace ids.
                if (!string.IsNullOrWhiteSpace(interviewResult.AddressId))
                {
                    // The lookup uses the survey id stored on the interview result, not the
                    // surveyId argument.
                    JToken addressParaData = _cmdletInvoker.GetAddressParaData(interviewResult.AddressId, interviewResult.SamplingPointId, interviewResult.SurveyId);
                    WriteParaDataLine(surveyId, interviewId, "Address", addressParaData);
                }
            }

            WriteParaDataLine(surveyId, interviewId, "InterviewerId", survey.InterviewerId);
            WriteParaDataLine(surveyId, interviewId, "EndReason", interviewResult.Reason);
            // The end time is the moment this writer runs. It is written in UTC round-trip format,
            // with seven fractional-second digits and a Z suffix.
            WriteParaDataLine(surveyId, interviewId, "InterviewEndTime", DateTime.UtcNow.ToString("o"));
            // StandardName gives the zone's standard-time name even while daylight saving time is
            // in effect.
            WriteParaDataLine(surveyId, interviewId, "TimeZone", TimeZoneInfo.Local.StandardName);
            // The current culture's name reflects the device locale.
            WriteParaDataLine(surveyId, interviewId, "LocaleId", System.Globalization.CultureInfo.CurrentCulture.Name);
            WriteParaDataLine(surveyId, interviewId, "TestInterview", interviewResult.IsTest);
            WriteParaDataLine(surveyId, interviewId, "SurveyETag", interviewResult.SurveyETag);
            // The device id is read from settings under SettingKey.EditDeviceId on each call.
            WriteParaDataLine(surveyId, interviewId, "DeviceId", _settingsManager.GetSetting(SettingKey.EditDeviceId));
            // Wraps the ETag as ETag(...). For example, an ETag of abc gives ETag(abc), and a null
            // ETag gives ETag().
            WriteParaDataLine(surveyId, interviewId, "SurveyVersion", $"ETag({interviewResult.SurveyETag})");
        }
    }
}
